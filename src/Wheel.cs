/*
 * Spins the wheel's Rigidbody2D, brakes it and awards the slot it stops on. SpinWheel picks a
 * target speed and sets canSpin, and BreakWheelAfter sets canBreak two seconds later. Update
 * pushes toward the target, then brakes until the velocity turns positive and calls RevealPrize,
 * which shows the win panel and starts the SaveData wheel timer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Wheel : MonoBehaviour
{
    [SerializeField] private Button spinButton;
    private float turnForce;
    private bool canBreak, canSpin;
    private Rigidbody2D rb;
    private float velocity;
    [SerializeField] private WheelObject[] winObjects;
    [SerializeField] private GameObject winPanel;

    [SerializeField] private GameObject exitButton;
    
    private void Start()
    {
            transform.rotation = Quaternion.identity;
            rb = GetComponent<Rigidbody2D>();
    }
    
    private void Update(){
        if(canBreak){
            canSpin = false;

            // Positive torque opposes the clockwise spin and is larger when faster: -1200 gets 30,
            // -700 gets 20, -300 gets 10, while -100 and anything past -1500 get 5.
            if(rb.angularVelocity > -1500.0f && rb.angularVelocity <= -1000.0f)
                rb.AddTorque(30.0f);
            else if(rb.angularVelocity > -1000f && rb.angularVelocity <= -500f && rb.angularVelocity < -1.0f)
                rb.AddTorque(20.0f);
                
            else if(rb.angularVelocity > -500f && rb.angularVelocity <= -250f && rb.angularVelocity < -1.0f)
                rb.AddTorque(10.0f);
            else if(rb.angularVelocity < 0)
                rb.AddTorque(5.0f);
            else if(rb.angularVelocity > 0){
                rb.angularVelocity = 0f;
                canBreak = false;
                RevealPrize();
            }
        }
        
        if(canSpin){
            rb.AddTorque(Mathf.SmoothDamp(rb.angularVelocity, turnForce, ref velocity, .1f));
            if(rb.angularVelocity < turnForce)
                canSpin = false;
        }
    }
    
    public void SpinWheel(){
        exitButton.SetActive(false);
        transform.rotation = Quaternion.identity;
        // Rigidbody2D angular velocity is in degrees per second and negative means clockwise, so
        // the target is a clockwise speed between 350 and 600.
        turnForce = UnityEngine.Random.Range(-350f, -600f);
        transform.rotation = Quaternion.identity;
        velocity = 0f;
        canSpin = true;
        StartCoroutine(BreakWheelAfter(2.0f));
    }
    
    private IEnumerator BreakWheelAfter(float value){
        yield return new WaitForSeconds(value);
        canBreak = true;
    }
    
    private float CurFPS() => 1f / Time.deltaTime;
    
    private void RevealPrize(){
        // eulerAngles.z lies from 0 up to 360 and is cut into 45-degree slots, so 100 degrees
        // gives index 2.
        int z = (int)transform.rotation.eulerAngles.z;
        int index = 0;
        if(z < 0)
            index = (-z + 180)/45;
        else
            index = z/45;
        winPanel.SetActive(true);
        winPanel.GetComponent<WinPanel>().SetItem(winObjects[index]);
        GameObject.FindGameObjectWithTag("Data").GetComponent<SaveData>().StartCountWheelTime();
    }
}
