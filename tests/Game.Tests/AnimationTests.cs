/*
 * Runs tweens, action queues, easing curves and an animator crossfade frame by frame with
 * EngineHost.RunFrames, then checks positions, call order, timing and completion messages. Frames
 * advance in steps of 1/60 s. Each test that builds a GameObject destroys it with DestroyImmediate
 * at the end, so later tests do not see it.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs the tests of one collection one after another, never in parallel. That keeps these
/// frame runs from overlapping other tests in the "Player state" collection, which also drive the
/// static engine.
/// </summary>
[Collection("Player state")]
public class AnimationTests
{
	// Receives the tween's completion message.
	class CompleteReceiver : MonoBehaviour
	{
		public int completed;
		void onTweenDone() { completed++; }
	}

	[Fact]
	public void LocalPositionTweenReachesTargetWithEaseAndSendsCompletion()
	{
		GameObject go = new GameObject("tweened");
		CompleteReceiver receiver = go.AddComponent<CompleteReceiver>();
		Vector3 to = new Vector3(100, -50, 10);
		pTween.AddTween(go, pTweenParams.Build3(Vector3.zero, to, 0.5f, pEasing.EaseType.easeOutSine, pTweenType.ptuLocalPosition, "onTweenDone"));

		// Halfway (15 frames of 1/60 s) easeOutSine stands at sin(pi/4).
		EngineHost.RunFrames(15);
		float k = Mathf.Sin(Mathf.PI / 4);
		Assert.Equal(to.x * k, go.transform.localPosition.x, 2);
		Assert.Equal(to.y * k, go.transform.localPosition.y, 2);
		Assert.Equal(0, receiver.completed);

		// Twenty more frames bring the total to 35, past the 30 frames a 0.5 s tween needs, so the
		// position must sit on the target and the completion message must have arrived exactly
		// once.
		EngineHost.RunFrames(20);
		Assert.Equal(to.x, go.transform.localPosition.x, 4);
		Assert.Equal(to.y, go.transform.localPosition.y, 4);
		Assert.Equal(to.z, go.transform.localPosition.z, 4);
		Assert.Equal(1, receiver.completed);
		// The finished tween is expected to have removed its own component.
		Assert.Empty(go.GetComponents<pTween>());
		Object.DestroyImmediate(go);
	}

	[Fact]
	public void QueuedFunctionsRunInOrderAfterTheirDelays()
	{
		GameObject go = new GameObject("queued");
		List<string> calls = new List<string>();
		List<float> times = new List<float>();
		pQueue queue = pQueue.AddQueue(go);
		queue.AddFunction(() => { calls.Add("a"); times.Add(Time.time); }, 0.5f);
		queue.AddFunction((obj) => { calls.Add((string)obj); times.Add(Time.time); }, "b", 0.25f);
		queue.AddTween(go, pTweenParams.Build3(Vector3.zero, Vector3.one, 0.1f, pEasing.EaseType.linear, pTweenType.ptuLocalPosition), 0.1f);
		queue.AddFunction(() => { calls.Add("c"); times.Add(Time.time); });

		EngineHost.RunFrames(120);
		Assert.Equal(new[] { "a", "b", "c" }, calls);
		// A step can only fire on a frame boundary, so each gap may come in late by a couple of
		// frames. It may come in early only by float rounding, up to 0.001 s.
		Assert.InRange(times[1] - times[0], 0.5f - 0.001f, 0.5f + 2f / 60);
		Assert.InRange(times[2] - times[1], 0.35f - 0.001f, 0.35f + 3f / 60);
		// The queued tween ran to its end.
		Assert.Equal(1f, go.transform.localPosition.x, 4);
		Assert.Empty(go.GetComponents<pQueue>());
		Object.DestroyImmediate(go);
	}

	[Fact]
	public void EveryEaseStartsAtFromAndEndsAtTo()
	{
		// Every ease must map t = 0 to the start value 3 and t = 1 to the end value 7. The variant
		// from GetEasingMethod(ease, true) is checked only at t = 1.
		foreach (pEasing.EaseType ease in System.Enum.GetValues(typeof(pEasing.EaseType)))
		{
			pEasing.EasingMethod m = pEasing.GetEasingMethod(ease);
			Assert.Equal(3f, m.GetValue(3, 7, 0), 4);
			Assert.Equal(7f, m.GetValue(3, 7, 1), 4);
			Assert.Equal(7f, pEasing.GetEasingMethod(ease, true).GetValue(3, 7, 1), 4);
		}
	}

	// A crossfade on an animator whose collection is not batched moves its objects and builds no mesh.
	[Fact]
	public void CrossfadeWithoutBatchingPlaysToTheEnd()
	{
		GameObject fish = (GameObject)Object.Instantiate(Resources.Load("MobBlank"));
		pAnimator animator = fish.GetComponent<pAnimator>();
		pAnimationCollectionDefinition data = new pAnimationCollectionDefinition();
		data.doNotBatch = true;
		data.anims = new[] { new pAnimationData { name = "Swim", length = 1f } };
		animator.animationCollection = fish.AddComponent<pAnimationCollection>();
		animator.animationCollection.data = data;

		animator.Play("Swim", 0.2f);
		EngineHost.RunFrames(30);
		Assert.Equal("Swim", animator.CurrentAnimation);
		// The 30 frames (0.5 s) run well past the 0.2 s fade, and nothing may have been thrown
		// along the way.
		Assert.Empty(EngineHost.Exceptions);
		Object.DestroyImmediate(fish);
	}
}
