/*
 * Displays a skill name on a label, turning its object on and restoring full container opacity
 * each time Set is called.
 */
using UnityEngine;

public class EvriViaSkillNameEffect : MonoBehaviour
{
    public UIWidget container;
    public UILabel skillNameLabel;

    private GameObject _cachedGameObject;

    /// <summary>
    /// Looks up gameObject once and reuses it afterwards.
    /// </summary>
    public GameObject cachedGameObject
    {
        get
        {
            if (this._cachedGameObject == null)
            {
                this._cachedGameObject = this.gameObject;
            }
            return this._cachedGameObject;
        }
    }

    public void Set(string skillName)
    {
        this.cachedGameObject.SetActive(true);
        this.container.alpha = 1;

        this.skillNameLabel.text = skillName;
    }
}
