/*
 * Wraps a progress bar with an integer value and maximum; each change redraws the fill as their
 * ratio.
 */
using UnityEngine;

public class ProgressBarScript : MonoBehaviour {

    public tk2dUIProgressBar progressBar;

    private int val;
    private int valMax;

    public int Value {
        get { return val; }
        set {
            val = value;
            updateUI();
        }
    }

    public int ValueMax {
        get { return valMax; }
        set {
            valMax = value;
            if (val > valMax) {
                val = valMax;
            }
            updateUI();
        }
    }

    public void updateUI () {
        // For example, value 3 of 4 gives a fill of 0.75.
        progressBar.Value = (float)val / (float)valMax;
    }
}
