/*
 * Configures three layers of FishGenerator pairs in Awake: foreground, background and silhouette.
 * Each layer gets a vertical offset and height scaled by its coefficient, its own name list, and
 * lane, timing, speed and scale values taken from parallel arrays by layer index. Element 0 of
 * each layer array faces right and element 1 faces left. Each generator gets a removal window on
 * its side, extending to VirtualWidth * 1.5. Setting Enabled forwards the value to every
 * configured generator.
 */
using UnityEngine;
using System.Collections.Generic;

public class FishSectionInitializer : MonoBehaviour
{
	public FishGenerator[] generatorsFg;
	public FishGenerator[] generatorsBg;
	public FishGenerator[] generatorsSilhouette;
	public string[] fishNamesBig;
	public string[] fishNamesSmall;
	public float top, height;
	protected float fgCoef = 1.2f, bgCoef = 0.8f, silhouetteCoef = 0.6f;
	/// <summary>
	/// These parallel arrays are indexed by layer: 0 foreground, 1 background, 2 silhouette.
	/// </summary>
	protected float[] laneHeight = new float[] {200, 150, 100};
	protected float[] fishHeight = new float[] {100, 80, 50};
	protected float[] timeFrom = new float[] {2.5f, 2f, 1.5f};
	protected float[] timeTo = new float[] {3, 2.5f, 2};
	protected float[] speedFrom = new float[] {80, 50, 30};
	protected float[] speedTo = new float[] {150, 90, 60};
	protected float[] scaleFrom = new float[] {0.8f, 0.6f, 0.8f};
	protected float[] scaleTo = new float[] {1.0f, 0.8f, 1.0f};
	/// <summary>
	/// The 2000 default is replaced in Awake.
	/// </summary>
	protected float selfDestruct = 2000;
	protected List<FishGenerator> allGenerators = new List<FishGenerator>();

	private void Awake ()
	{
		selfDestruct = GUIManager.Instance.VirtualWidth * 1.5f;
		// scaleX has to be set before updateGenerator runs, because speeds are multiplied by it.
		// Each layer array needs at least two elements.
		generatorsFg[0].scaleX = generatorsBg[0].scaleX = generatorsSilhouette[0].scaleX = 1;
		generatorsFg[1].scaleX = generatorsBg[1].scaleX = generatorsSilhouette[1].scaleX = -1;

		foreach (FishGenerator generator in generatorsFg) {
			generator.transform.localPosition = new Vector3(generator.transform.localPosition.x, - top * fgCoef, generator.transform.localPosition.z);
			generator.height = height * fgCoef;
			generator.fishNames = new List<string>(fishNamesBig);
			generator.selfDestructMin = 0;
			generator.selfDestructMax = selfDestruct;
			updateGenerator(generator, 0);
			allGenerators.Add(generator);
		}
		foreach (FishGenerator generator in generatorsBg) {
			generator.transform.localPosition = new Vector3(generator.transform.localPosition.x, - top * bgCoef, generator.transform.localPosition.z);
			generator.height = height * bgCoef;
			generator.fishNames = new List<string>(fishNamesBig);
			generator.selfDestructMin = 0;
			generator.selfDestructMax = selfDestruct;
			updateGenerator(generator, 1);
			allGenerators.Add(generator);
		}
		foreach (FishGenerator generator in generatorsSilhouette) {
			generator.transform.localPosition = new Vector3(generator.transform.localPosition.x, - top * silhouetteCoef, generator.transform.localPosition.z);
			generator.height = height * silhouetteCoef;
			generator.fishNames = new List<string>(fishNamesSmall);
			generator.selfDestructMin = 0;
			generator.selfDestructMax = selfDestruct;
			updateGenerator(generator, 2);
			allGenerators.Add(generator);
		}

		// Replaces the (0, selfDestruct) window set in the loops with (-selfDestruct, 0) for the
		// left-facing generators. With VirtualWidth 1000 this gives 1500 for right-facing
		// generators and -1500 for left-facing ones.
		generatorsFg[1].selfDestructMin = generatorsBg[1].selfDestructMin = generatorsSilhouette[1].selfDestructMin = -selfDestruct;
		generatorsFg[1].selfDestructMax = generatorsBg[1].selfDestructMax = generatorsSilhouette[1].selfDestructMax = 0;
	}

	protected void updateGenerator (FishGenerator gen, int index)
	{
		gen.laneHeight = laneHeight[index];
		gen.fishHeight = fishHeight[index];
		gen.timeFrom = timeFrom[index];
		gen.timeTo = timeTo[index];
		// The sign of the speed follows scaleX, so left-facing foreground fish get speeds from -80
		// to -150.
		gen.speedFrom = speedFrom[index] * gen.scaleX;
		gen.speedTo = speedTo[index] * gen.scaleX;
		gen.scaleFrom = scaleFrom[index];
		gen.scaleTo = scaleTo[index];
	}

	public bool Enabled
	{
		// Write-only, so there is no way to read back the current state.
		set {foreach (FishGenerator generator in allGenerators) {generator.Enabled = value;}}
	}
}
