/*
 * Sets up the board background for one map section. Every foreground and silhouette fish generator
 * gets that section's fish resource names and is initialized, and only the section whose id
 * matches is shown. Deinit undoes this, and Start calls it so everything stays hidden until Init
 * runs.
 */
using UnityEngine;
using System.Collections.Generic;


public class BoardBackgroundsScript : SafeEventListener {

	public GameObject cameraCont;
	public FishGeneratorStatic[] fishFg;
	public FishGeneratorStatic[] fishSilhouette;
	public BoardBackgroundInfo[] sections;

	public void Init(int sectionId) {
		foreach (FishGeneratorStatic fishFGStatic in fishFg) {
			// Names are built from the section id, so section 3 gives MapS3Fish1 to MapS3Fish3.
			// Silhouette generators get the matching Small names.
			fishFGStatic.fishNames = new List<string>() { 
				Sprintf.s("MapS%dFish1", sectionId), 
				Sprintf.s("MapS%dFish2", sectionId), 
				Sprintf.s("MapS%dFish3", sectionId) };
			fishFGStatic.Init();
		}
		
		foreach (FishGeneratorStatic fishSilhouetteStatic in fishSilhouette) {
			fishSilhouetteStatic.fishNames = new List<string>() { 
				Sprintf.s("MapS%dFish1Small", sectionId), 
				Sprintf.s("MapS%dFish2Small", sectionId), 
				Sprintf.s("MapS%dFish3Small", sectionId) };
			fishSilhouetteStatic.Init();
		}

		foreach (BoardBackgroundInfo section in sections) {
			section.UpdateState(section.id == sectionId);
		}
	}

	public void Deinit() {
		foreach (FishGeneratorStatic fishFGStatic in fishFg) {
			fishFGStatic.Deinit();
		}
		
		foreach (FishGeneratorStatic fishSilhouetteStatic in fishSilhouette) {
			fishSilhouetteStatic.Deinit();
		}

		foreach (BoardBackgroundInfo section in sections) {
			section.UpdateState(false);
		}
	}

	void Start () {
		Deinit();
	}

}
