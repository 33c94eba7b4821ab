/*
 * Scrolls a texture on this renderer's second shared material through rows times columns frames in
 * an endless coroutine, advancing one frame every 1/framesPerSecond seconds.
 */
using UnityEngine;
using System.Collections;



    public class WorldMapUVAnimation : MonoBehaviour
    {
        public int columns = 1;
        public int rows = 200;
        public float framesPerSecond = 30;

        int index = 0;

        void Start()
        {

            StartCoroutine(updateTiling());
        }

        IEnumerator updateTiling()
        {
            while (true)
            {
                index++;
                if (index >= rows * columns)
                {
                    index = 0;
                }

                // X is the fractional part of index/columns and y is the row over rows; with one
                // column and 200 rows, index 50 gives an offset of 0 and 0.25.
                Vector2 offset = new Vector2((float) index / columns - (index/columns), (float)(index / columns) / rows);

                GetComponent<Renderer>().sharedMaterials[1].SetTextureOffset("_MainTex", offset);

                yield return new WaitForSeconds(1f/framesPerSecond);
            }
        }
    }
