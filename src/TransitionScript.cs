/*
 * Runs the full-screen transition shown while the game scene loads. A "Show" event tweens the
 * panel up from below the screen and starts the fish, bubbles and top strip. When the tween ends,
 * ptcOnShow destroys the running game, shows the blurred background, hides the map and starts an
 * additive async load of the "normal" scene. Update waits until a "Call" event sets levelLoaded
 * and minShowTime has run out, then queues the hide and the board pre-start. When the hide tween
 * ends, ptcOnHide stops the effects and queues the board start.
 */
using UnityEngine;
using System;
using System.Collections;

public class TransitionScript : SafeEventListener {
	private float ANIM_TIME_IN	= 1.4f;
	private float ANIM_TIME_OUT	= 1.4f;

	//-------------------------------------------------
	// Variables
	//-------------------------------------------------
	private bool isShown = false;
	private Vector3 finalPosition;
	private Vector3 originalPositionShow;
	private bool levelLoaded;
	private bool loadingLevel;

	//-------------------------------------------------
	// Componentes
	//-------------------------------------------------
	public ParticleSystem part;
	public TransitionFish[] fish;
	public TransitionTopScript top;

	public float minShowTime;
	private float timeLeft;
	private float loadingTime;


	//-------------------------------------------------
	// Unity
	//-------------------------------------------------
	void Awake() {
		//Posicion de origen
		transform.localPosition = new Vector3(10000, 10000, transform.localPosition.z);

		//Posiciones disponibles
		finalPosition = new Vector3(GUIManager.Instance.VirtualWidth / 2,
			0, transform.localPosition.z);

		// The start point is centred and 1.1 virtual heights down, fully off screen; for example a
		// VirtualHeight of 960 gives y = -1056.
		originalPositionShow = new Vector3(
			GUIManager.Instance.VirtualWidth / 2,
			-GUIManager.Instance.VirtualHeight * 1.1f, transform.localPosition.z);

		//Pausar Burbujas
		part.Simulate(part.startLifetime);
		updateContent(false);

		//Listeners
		EventManager.Instance.AddListener(this, "WindowEvent");
	}

	//-------------------------------------------------
	// Event Listeners
	//-------------------------------------------------
	protected override void HandleEvent(IEvent e) {
		// The cast assumes only WindowEvents arrive, the one type this listener subscribes to.
		WindowEvent evt = (WindowEvent)e;

		if(evt.name.Equals(name)) {
			if(evt.action.Equals("Show")) {
				// The event's param is passed on as the section id for the fish.
				Show(evt.animate, evt.param);
			}
			else if(evt.action.Equals("Hide")) {
				Hide(evt.animate);
			}
			else if(evt.action.Equals("Call")) {
				// "Call" marks the level as loaded, and Update finishes the transition once the
				// minimum show time has also run out.
				levelLoaded = true;
			}
		}
	}

	protected void updateContent(bool isEnabled, int sectionId = 1) {
		if(isEnabled) {
			top.Play();
			part.Play();
		}
		else {
			part.Pause();
			top.Stop();
		}

		foreach(TransitionFish f in fish) {
			f.Enabled = isEnabled;
			if (isEnabled)
				f.InitChasedFish(sectionId);
		}
	}

	//-------------------------------------------------
	// Funciones
	//-------------------------------------------------
	public void Show(bool animate=true, int sectionId = 1) {
		// A Show while already shown is ignored. The load flags are reset so that no state from an
		// earlier cycle triggers Update early.
		if(!isShown) {

			pTween.Stop(gameObject);

			isShown = true;
			levelLoaded = false;
			loadingLevel = false;

			if(animate) {
				pTween.AddTween(gameObject,
					pTweenParams.Build3(
						originalPositionShow,
						finalPosition,
						ANIM_TIME_IN,
						pEasing.EaseType.easeOutQuad,
						"ptuLocalPosition", "ptcOnShow")
				);

				//Sonido
				AudioMgr.Instance.PlaySound("transition_in");
			}
			else {
				transform.localPosition = finalPosition;
				// Without animation the arrival callback is called at once, so loading still
				// starts.
				ptcOnShow();
			}

			updateContent(true, sectionId);
			GUIWindowHorizontal.OnWindowOpen(null);
		}
	}

	public void Hide(bool animate=true) {
		if(isShown) {

			pTween.Stop(gameObject);

			isShown = false;

			if(animate) {
				pTween.AddTween(gameObject,
					pTweenParams.Build3(
						finalPosition,
						originalPositionShow,
						ANIM_TIME_OUT,
						pEasing.EaseType.easeInQuad,
						"ptuLocalPosition", "ptcOnHide")
						);

				//Sonido
				AudioMgr.Instance.PlaySound("transition_out");
			}
			else {
				transform.localPosition = originalPositionShow;
				ptcOnHide();
			}

			GUIWindowHorizontal.OnWindowClose(null);
		}
	}
	
	void Update() {
		if(loadingLevel) {
			if(!levelLoaded) {
				// loadingTime counts only until "Call" arrives and goes to analytics, while
				// timeLeft counts down regardless. For example, with minShowTime 2: a 0.5 s load
				// hides after 2 s, and a 3 s load hides right after "Call".
				loadingTime += Time.deltaTime;
			}

			timeLeft -= Time.deltaTime;
			if(levelLoaded && timeLeft < 0) {
				AudioMgr.Instance.PlayLevel(true);

				loadingLevel = false;
				EventManager.Instance.QueueEvent(new WindowEvent("Transition", "Hide", 0, 0, 0, 0));
				// The goals window is hidden 0.3 s later through the timer rather than together
				// with the transition.
				ThreadsafeTimer.Instance.Later(0.3f, delegate (object obj) {
					EventManager.Instance.QueueEvent(new WindowEvent("VictoryConditions", "Hide", 0, 0, 0, 0));
				}, null);
				EventManager.Instance.QueueEvent(new BoardEvent("PreStart", 0));
				
				AnalyticsManager.Instance.LevelStarted(NormalBoardInit.LEVEL, loadingTime);
			}
		}
	}

	//-------------------------------------------------
	// pTween.Callbacks
	//-------------------------------------------------
	protected void ptcOnShow() {
		EventManager.Instance.TriggerEvent(new WindowEvent("NormalGame", "Destroy"));

		EventManager.Instance.TriggerEvent(new WindowEvent("BlurCamera", "Show", 1,GameUtils.GetLevel(NormalBoardInit.LEVEL).sectionId));
		EventManager.Instance.QueueEvent(new WindowEvent("Map", "Hide"));

		// Low background loading priority lets the async load run with less impact on the frame,
		// so the transition keeps animating.
		Application.backgroundLoadingPriority = ThreadPriority.Low;
		levelLoaded = false;
		loadingLevel = true;
		timeLeft = minShowTime;
		loadingTime = 0;

		AdsMgr.Instance.InitVideoAd();
		// Loads the "normal" scene additively, so the current scene's objects, this transition
		// included, stay alive.
		StartCoroutine(loadLevel());
	}

    IEnumerator loadLevel()
    {
        Utils.DebugLog("LoadLevel Async");

        yield return Application.LoadLevelAdditiveAsync("normal");
    }

	protected void ptcOnHide() {
		// Effects are stopped only after the panel has left the screen, and then the board is told
		// to start.
		updateContent(false);
		Utils.DebugLog("Transition: GB.Start");
		EventManager.Instance.QueueEvent(new BoardEvent("Start", 0));
	}
}
