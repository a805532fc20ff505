/*
 * Controls a wheel button whose visibility and spin follow polled state. Init hides it and starts
 * checkState, which reschedules itself every second and calls updateState. Show and Hide gate the
 * button. While it is shown, updateState compares whether the wheel is enabled, and whether it is
 * available with a video, against the last values seen, and changes the container, the exclamation
 * mark and the spin only when these differ. Tapping queues the wheel window, tagged by whether it
 * opened because turns ran out.
 */
using UnityEngine;

public class WheelButton : SafeEventListener {
	//-------------------------------------------------
	// Componentes
	//-------------------------------------------------
	public GameObject mainCont;
	public GameObject wheelSprite;
	public GameObject exclamationMark;

	//-------------------------------------------------
	// Variables
	//-------------------------------------------------
	protected bool isShown = false;
	protected bool isActive;
	protected bool isEnabled;
	protected bool isOutOfTurns;
	protected float initialRotation = -65;
	/// <summary>
	/// The spin runs from -65 to 295 degrees, one full turn.
	/// </summary>
	protected float endRotation = 360-65;


	//-------------------------------------------------
	// Funciones
	//-------------------------------------------------
	public void Init() {
		Utils.ObjectActive(exclamationMark, false);
		Utils.ObjectActive(mainCont, false);

		// Starts the once-a-second polling chain; each call to Init starts another such chain.
		checkState(null);
	}

	public void Show(bool outOfTurns) {
		isOutOfTurns = outOfTurns;
		if(!isShown) {
			Utils.DebugLog("WheelButton.Show");
			isShown = true;
			// The cached flags are cleared so that updateState sees the current state as a change
			// and applies the visuals again.
			isActive = false;
			isEnabled = false;
			Utils.ObjectActive(exclamationMark, false);
			Utils.ObjectActive(mainCont, false);

			updateState();
		}
	}

	public void Hide() {
		if(isShown) {
			Utils.DebugLog("WheelButton.Hide");
			isShown = false;
			Utils.ObjectActive(exclamationMark, false);
			Utils.ObjectActive(mainCont, false);

			stopAnimation();
		}
	}

	protected void stopAnimation() {
		Utils.DebugLog("Stopping Animation");
		pQueue.Stop(wheelSprite);
		pTween.Stop(wheelSprite);

		wheelSprite.transform.localRotation = Quaternion.Euler(0,0,initialRotation);
		wheelSprite.transform.parent.localScale = wheelSprite.transform.parent.localScale;
	}

	protected void startAnimation() {
		Utils.DebugLog("Starting Animation");
		//Tween
		float time = 2;
		pQueue queue = pQueue.AddQueue(wheelSprite, true);
		// Each pass turns the wheel once over 2 s with easeOutSine.
		queue.AddTween(wheelSprite, pTweenParams.BuildF(initialRotation, endRotation, time,
			pEasing.EaseType.easeOutSine, "raysRotationZ"), time);
	}

	//-------------------------------------------------
	// Timer Listener
	//-------------------------------------------------
	protected void checkState(object o) {
		// Rescheduled before updating, so polling continues while the button is hidden;
		// updateState then returns early.
		ThreadsafeTimer.Instance.Later(1, checkState);

		updateState();
	}

	protected void updateState() {
		if(!isShown) {
			//Si ya está escondido, termino ya
			return;
		}

		bool newEnabled = GUIUtils.IsWheelEnabled();
		bool newActive = GUIUtils.IsWheelAvailable() && WheelWindow.IsVideoAvailable();

		if(newEnabled && !isEnabled) {
			Utils.ObjectActive(exclamationMark, true);
			Utils.ObjectActive(mainCont, true);
			// isActive is set to the opposite of newActive so that the check below always fires.
			// newActive true starts the spin, and newActive false hides the mark and stops the
			// spin.
			isActive = !newActive;
		}
		else if(!newEnabled && isEnabled)  {
			Utils.ObjectActive(exclamationMark, false);
			Utils.ObjectActive(mainCont, false);

			stopAnimation();
			isActive = !newActive;
		}
		isEnabled = newEnabled;

		if(!isEnabled) {
			//Ya se apagó
			return;
		}



		// Only changes in availability start or stop the spin, so the animation is not restarted
		// every second.
		if(newActive && !isActive) {
			Utils.ObjectActive(exclamationMark, true);

			startAnimation();
		}
		else if(!newActive && isActive) {
			Utils.ObjectActive(exclamationMark, false);

			stopAnimation();
		}

		isActive = newActive;
	}

	//-------------------------------------------------
	// Input
	//-------------------------------------------------
	public void ShowWheelWindow() {
		// Param is 1 when out of turns and 0 otherwise, and the category is "out_of_moves" or
		// "bottom_bar" to match.
		WindowEvent evt = new WindowEvent("WheelWindow", "Show", isOutOfTurns ? 1 : 0);
		evt.category = isOutOfTurns ? "out_of_moves" : "bottom_bar";
		EventManager.Instance.QueueEvent(evt);
	}
}
