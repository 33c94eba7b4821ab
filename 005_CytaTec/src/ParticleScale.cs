/*
 * Rescales each particle system, legacy emitter and trail under this object from a fixed reference
 * scale to particleScale. With IsrenderQueue it also raises their shared materials' render queue
 * above the nearest parent UIPanel. Unless isSetLayer is set, it moves the hierarchy to layer 8.
 * Awake stops the particle systems, and they are restarted only after the scaling in Start. With
 * isDestroy the component removes itself after Start, so the scaling runs once.
 */
using UnityEngine;

public class ParticleScale : MonoBehaviour
{
    public float particleScale = 70f;
    public bool isDestroy = true;
    public bool alsoScaleGameobject = false;
    private float prevScale;

    /// <summary>
    /// 4500 unless IsrenderQueue is set and a parent UIPanel is found, in which case it becomes
    /// that panel's starting queue plus 1000.
    /// </summary>
    private int renderQueue = 4500;
    public bool IsrenderQueue { get; set; }
    public bool isSetLayer = false;
    
    void Awake()
    {
        ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
        foreach( ParticleSystem system in systems)
        {
            system.Stop();
        }
    }

    void Start()
    {

        // Walks up to the nearest ancestor that has a UIPanel and stops there, even when
        // IsrenderQueue is off.
        Transform trans = transform.parent;
        while( trans!= null)
        {
            if(trans.GetComponent<UIPanel>())
            {
                if(IsrenderQueue)
                {
                    renderQueue = trans.GetComponent<UIPanel>().startingRenderQueue + 1000;
                    Debug.Log(trans.GetComponent<UIPanel>().startingRenderQueue);
                }
                
                break;
            }
            trans = trans.parent;
        }
            
        // prevScale is a fixed reference rather than an earlier value, so the factor is
        // particleScale / 359.99997; the default 70 gives about 0.1944.
        prevScale = 359.99997f;

        // A scale of zero or less, or one equal to the reference, skips all scaling.
        if (prevScale != (float)particleScale && particleScale > 0)
        {
            if (alsoScaleGameobject)
            {
                transform.localScale = new Vector3(particleScale, particleScale, particleScale);
            }

            float scaleFactor = particleScale / prevScale;            
            ScaleLegacySystems(scaleFactor);
            ScaleShurikenSystems(scaleFactor);
            ScaleTrailRenderers(scaleFactor);
            prevScale = particleScale;
        }

        if( !isSetLayer)
        {
            NGUITools.SetLayer(gameObject, 8);
        }

        if (isDestroy)
        {
            Destroy(GetComponent<ParticleScale>());
        }
    }

    void ScaleShurikenSystems(float scaleFactor)
    {
        if(IsrenderQueue)
        {
            SkinnedMeshRenderer[] effectmat = GetComponentsInChildren<SkinnedMeshRenderer>();
            foreach (SkinnedMeshRenderer psArg in effectmat)
            {         
                // sharedMaterial is the material asset itself, so the new render queue affects
                // every renderer that uses that material.
                if (psArg.GetComponent<Renderer>().sharedMaterial.shader.name == "Mobile/Particles/Additive")
                {
                    psArg.GetComponent<Renderer>().sharedMaterial.renderQueue = renderQueue;
                }
            }
        }

        ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem system in systems)
        {
            if (IsrenderQueue)
            {
                system.GetComponent<Renderer>().sharedMaterial.renderQueue = renderQueue;
            }
            
            system.startSpeed *= scaleFactor;
            system.startSize *= scaleFactor;
            system.gravityModifier *= scaleFactor;
            // Systems stopped in Awake are restarted only here, so when scaling is skipped they
            // stay stopped.
            system.Play();
        }
    }

    void ScaleLegacySystems(float scaleFactor)
    {
        // scale legacy systems
        ParticleEmitter[] emitters = GetComponentsInChildren<ParticleEmitter>();
        ParticleAnimator[] animators = GetComponentsInChildren<ParticleAnimator>();

        foreach (ParticleEmitter emitter in emitters)
        {
            if (IsrenderQueue)
            {
                emitter.GetComponent<Renderer>().sharedMaterial.renderQueue = renderQueue;
            }

            // Sizes, velocities and the animator forces below are multiplied by the same factor,
            // so legacy effects keep their proportions.
            emitter.minSize *= scaleFactor;
            emitter.maxSize *= scaleFactor;
            emitter.worldVelocity *= scaleFactor;
            emitter.localVelocity *= scaleFactor;
            emitter.rndVelocity *= scaleFactor;
        }
        foreach (ParticleAnimator animator in animators)
        {
            animator.force *= scaleFactor;
            animator.rndForce *= scaleFactor;
        }
    }

    void ScaleTrailRenderers(float scaleFactor)
    {
        TrailRenderer[] trails = GetComponentsInChildren<TrailRenderer>();

        foreach (TrailRenderer trail in trails)
        {
            if (IsrenderQueue)
            {
                trail.GetComponent<Renderer>().sharedMaterial.renderQueue = renderQueue;
            }

            // Trail widths scale by the same factor as the particles.
            trail.startWidth *= scaleFactor;
            trail.endWidth *= scaleFactor;
        }
    }
}
