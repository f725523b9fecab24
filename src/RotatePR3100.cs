using UnityEngine;

/// <summary>
/// Turns the parlour as RotateTSR turns the close-up: each time it wraps, it snaps back and moves
/// every cow's material on by one. TSRManager.materialId carries the cycle between the two.
/// </summary>
public class RotatePR3100 : MonoBehaviour
{
    public float speed;
    private Transform[] cowRow;

    public Transform rotationCows;
    public Material[] cowMaterials;
    public int enteringCowMaterial;

    // Start is called before the first frame update
    void Start()
    {
        cowRow = new Transform[rotationCows.childCount];
        for (int i = 0; i < cowRow.Length; i++)
        {
            cowRow[i] = rotationCows.GetChild(i).GetChild(0).Find("cow_low");
        }
        ChangeMaterials();
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(new Vector3(0, -Time.deltaTime * speed));
        float y = transform.localRotation.eulerAngles.y;
        if (y <= 357 && y >= 356)
        {
            transform.localRotation = Quaternion.Euler(0, 3, 0);
            ChangeMaterials();
        }
    }

    /// <summary>
    /// Starts from TSRManager.materialId and leaves the last cow's id there for the next shift.
    /// </summary>
    void ChangeMaterials()
    {
        int mat_id = TSRManager.materialId;
        for (int i = 0; i < cowRow.Length; i++)
        {
            mat_id = mat_id == 2 ? 0 : mat_id + 1;
            cowRow[i].GetComponent<Renderer>().material = cowMaterials[mat_id];
            if (i == 0)
            {
                enteringCowMaterial = mat_id;
            }
        }
        TSRManager.materialId = mat_id;
    }
}
