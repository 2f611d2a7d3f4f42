using UnityEngine;

public class SafeArea : MonoBehaviour
{
    [SerializeField]
    private float shift;

    private void Start()
    {
        UpdateSafeArea();
    }

    private void UpdateSafeArea()
    {
        // Shifts right by the safe-area inset divided by 200. For example, a 100 px inset moves it
        // by 0.5 units. The shift stored by the last call is taken off first, so calls do not
        // add up.
        transform.position = new Vector3(transform.position.x - shift + Screen.safeArea.x/200, transform.position.y, transform.position.z);
        shift = Screen.safeArea.x/200;
    }

    /// <summary>
    /// Runs in the editor whenever values change; the stored shift keeps it from building up.
    /// </summary>
    private void OnValidate()
    {
        UpdateSafeArea();
    }
}
