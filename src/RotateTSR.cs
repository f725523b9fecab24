/*
 * Turns this transform about Y and, each time the angle wraps into a narrow band, snaps it back
 * and recolours a ring of cow models from a three-material cycle. OnEnable collects the "cow_low"
 * transform under each child of rotationCows, starting the cycle from TSRManager.materialId.
 * Update continues that cycle from next_change on each snap. TSRManager reads next_change back
 * when leaving this view.
 */
using UnityEngine;

public class RotateTSR : MonoBehaviour
{
    /// <summary>
    /// Degrees per second; a positive value makes the Y angle fall.
    /// </summary>
    public float speed;
    private Transform[] cowRow;

    public Transform rotationCows;
    public Material[] cowMaterials;
    private int mat_id;
    public int next_change;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    private void OnEnable()
    {
        cowRow = new Transform[rotationCows.childCount];
        mat_id = TSRManager.materialId;
        for (int i = 0; i < cowRow.Length; i++)
        {
            // Example: with materialId 1 and four children, the cows get 2, 0, 1, 2 and
            // next_change ends at 2.
            mat_id = mat_id == 2 ? 0 : mat_id + 1;
            // Each child needs a first child that holds a "cow_low" transform with a Renderer.
            cowRow[i] = rotationCows.GetChild(i).GetChild(0).Find("cow_low");
            cowRow[i].GetComponent<Renderer>().material = cowMaterials[mat_id];
        }
        // Reading material gives the renderer its own instance, so changing the queue leaves the
        // assets in cowMaterials untouched; at least two children are needed.
        cowRow[0].GetComponent<Renderer>().material.renderQueue = 2500;
        cowRow[1].GetComponent<Renderer>().material.renderQueue = 2500;
        cowRow[rotationCows.childCount - 1].GetComponent<Renderer>().material.renderQueue = 2500;
        next_change = mat_id;
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(new Vector3(0, -Time.deltaTime * speed));
        if(transform.localRotation.eulerAngles.y <= 357)
        {
            if (transform.localRotation.eulerAngles.y >= 356)
            {
                transform.localRotation = Quaternion.Euler(0,3,0);
                // Restarting from next_change makes each pass continue the colour cycle instead of
                // repeating the same one.
                mat_id = next_change;
                for (int i = 0; i < cowRow.Length; i++)
                {
                    mat_id = mat_id == 2 ? 0 : mat_id + 1;
                    // The copy that reading material made last pass is replaced now, so it is destroyed.
                    if (System.Array.IndexOf(cowMaterials, cowRow[i].GetComponent<Renderer>().sharedMaterial) < 0)
                    {
                        Destroy(cowRow[i].GetComponent<Renderer>().sharedMaterial);
                    }
                    cowRow[i].GetComponent<Renderer>().material = cowMaterials[mat_id];
                }
                cowRow[0].GetComponent<Renderer>().material.renderQueue = 2500;
                cowRow[1].GetComponent<Renderer>().material.renderQueue = 2500;
                cowRow[rotationCows.childCount - 1].GetComponent<Renderer>().material.renderQueue = 2500;
                next_change = mat_id;
            }
        }
        if (transform.localRotation.eulerAngles.y >= 0)
        {
            // Inside the window from 0 to 0.1 degrees, just before the wrap, the second-to-last
            // cow also gets queue 2500.
            if (transform.localRotation.eulerAngles.y <= 0.1f)
            {
                cowRow[rotationCows.childCount - 2].GetComponent<Renderer>().material.renderQueue = 2500;
            }
        }
    }
}
