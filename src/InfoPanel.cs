/*
 * Fades in or out with the fields from Panel. Each frame the panel alpha copies the background
 * alpha.
 */
using UnityEngine;

public class InfoPanel : Panel
{

    
    void Update()
    {
        if(hasToOpen == true)
        {
            this.background.alpha = Mathf.SmoothDamp(this.background.alpha, 1f, ref this.fVelocity, this.smoothTime);
            this.panel.alpha = this.background.alpha;

            // Opening ends once alpha passes 0.99.
            if(this.background.alpha > 0.99f)
            {
                hasToOpen = false;
            }
        }
        else if(hasToClose == true)
        {
            this.background.alpha = Mathf.SmoothDamp(this.background.alpha, 0f, ref this.fVelocity, this.smoothTime);
            this.panel.alpha = this.background.alpha;

            // SmoothDamp only gets close to 0, so closing ends below 0.01 and then deactivates the
            // object.
            if(this.background.alpha < 0.01f)
            {
                hasToClose = false;
                this.gameObject.SetActive(false);
            }
        }
    }

    
}
