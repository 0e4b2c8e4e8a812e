/*
 * Spawns NumberOfNPC yellow @ glyphs, all stacked at the world origin. Each one is a TextMeshPro
 * object or a legacy TextMesh object, depending on SpawnType.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TMPro.Examples
{

    public class Benchmark03 : MonoBehaviour
    {
        public int SpawnType;
        public int NumberOfNPC = 12;
        public Font TheFont;

        void Awake()
        {

        }

        // Use this for initialization
        void Start()
        {
            for (int i = 0; i < NumberOfNPC; i++)
            {
                // Only 0 selects TextMeshPro; every other value takes the legacy TextMesh path.
                if (SpawnType == 0)
                {
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0);

                    TextMeshPro textMeshPro = go.AddComponent<TextMeshPro>();
                    textMeshPro.alignment = TextAlignmentOptions.Center;
                    textMeshPro.fontSize = 96;
                    textMeshPro.text = "@";
                    textMeshPro.color = new Color32(255, 255, 0, 255);
                }
                else
                {
                    GameObject go = new GameObject();
                    go.transform.position = new Vector3(0, 0, 0);

                    TextMesh textMesh = go.AddComponent<TextMesh>();
                    // This path needs TheFont assigned; a TextMesh draws with its renderer's
                    // material, so the font's own material is put there to match the font.
                    textMesh.GetComponent<Renderer>().sharedMaterial = TheFont.material;
                    textMesh.font = TheFont;
                    textMesh.anchor = TextAnchor.MiddleCenter;
                    textMesh.fontSize = 96;
                    textMesh.color = new Color32(255, 255, 0, 255);
                    textMesh.text = "@";
                }
            }
        }
    }
}
