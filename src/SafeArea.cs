using UnityEngine;

public class SafeArea : MonoBehaviour
{
    private void Start()
    {
        UpdateSafeArea();
    }

    private void UpdateSafeArea()
    {
        // Shifts right by the safe-area inset divided by 200. For example, a 100 px inset moves it
        // by 0.5 units. The shift adds to the current position, so every call moves it again.
        transform.position = new Vector3(transform.position.x + Screen.safeArea.x/200, transform.position.y, transform.position.z);
    }

    /// <summary>
    /// Runs in the editor whenever values change, so the shift builds up each time.
    /// </summary>
    private void OnValidate()
    {
        UpdateSafeArea();
    }
}
