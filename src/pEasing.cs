using System;

/// <summary>
/// Easing curves for pTween, pAnimator and the tk2d button tweens. Every curve maps 0..1 to a value
/// that starts at 0 and ends at 1; some overshoot on the way.
/// </summary>
public class pEasing
{
	public enum EaseType
	{
		linear,
		easeInSine,
		easeOutSine,
		easeInOutSine,
		easeInQuad,
		easeOutQuad,
		easeInCubic,
		easeOutCubic,
		easeInQuint,
		easeInExpo,
		easeInBounce,
		easeOutBounce,
		// A damped spring: overshoots about 13% once and settles on 1.
		easeOutBounce5,
		// The same spring damped harder: about 4% overshoot.
		easeOutBounce5Small,
		// Wheel spin-up from rest, and the long slow-down to the stop angle.
		easeInWheel,
		easeOutWheel,
	}

	/// <summary>
	/// One curve; inverse mirrors it, so an ease-in runs as the matching ease-out.
	/// </summary>
	public class EasingMethod
	{
		protected EaseType ease;
		protected bool inverse;

		public EasingMethod(EaseType ease, bool inverse)
		{
			this.ease = ease;
			this.inverse = inverse;
		}

		/// <summary>
		/// Blends as from * (1 - v) + to * v, so t = 1 gives exactly to for every curve.
		/// </summary>
		public float GetValue(float from, float to, float t)
		{
			float v = inverse ? 1f - curve(ease, 1f - t) : curve(ease, t);
			return from * (1f - v) + to * v;
		}
	}

	/// <summary>
	/// One point of a curve, reused for several value pairs.
	/// </summary>
	public class EasingObject
	{
		protected EasingMethod method;
		protected float t;

		public EasingObject(EaseType ease, float t)
		{
			method = GetEasingMethod(ease);
			this.t = t;
		}

		public float Get(float from, float to)
		{
			return method.GetValue(from, to, t);
		}
	}

	public static EasingMethod GetEasingMethod(EaseType ease, bool inverse = false)
	{
		return new EasingMethod(ease, inverse);
	}

	protected static float curve(EaseType ease, float t)
	{
		double x = t;
		switch (ease)
		{
		case EaseType.easeInSine: return (float)(1 - Math.Cos(x * Math.PI / 2));
		case EaseType.easeOutSine: return (float)Math.Sin(x * Math.PI / 2);
		case EaseType.easeInOutSine: return (float)((1 - Math.Cos(x * Math.PI)) / 2);
		case EaseType.easeInQuad: return (float)(x * x);
		case EaseType.easeOutQuad: return (float)(1 - (1 - x) * (1 - x));
		case EaseType.easeInCubic: return (float)(x * x * x);
		case EaseType.easeOutCubic: return (float)(1 - Math.Pow(1 - x, 3));
		case EaseType.easeInQuint: return (float)Math.Pow(x, 5);
		case EaseType.easeInExpo: return x <= 0 ? 0f : (float)Math.Pow(2, 10 * x - 10);
		case EaseType.easeInBounce: return 1f - bounceOut(1 - x);
		case EaseType.easeOutBounce: return bounceOut(x);
		// cos(2.5 pi) is 0, so both springs end exactly on 1.
		case EaseType.easeOutBounce5: return (float)(1 - Math.Exp(-5 * x) * Math.Cos(2.5 * Math.PI * x));
		case EaseType.easeOutBounce5Small: return (float)(1 - Math.Exp(-8 * x) * Math.Cos(2.5 * Math.PI * x));
		case EaseType.easeInWheel: return (float)(x * x);
		case EaseType.easeOutWheel: return (float)(1 - Math.Pow(1 - x, 5));
		}
		return t;
	}

	/// <summary>
	/// Four falling arcs of shrinking height, the last one landing on 1.
	/// </summary>
	protected static float bounceOut(double x)
	{
		double n = 7.5625, d = 2.75;
		if (x < 1 / d) return (float)(n * x * x);
		if (x < 2 / d) { x -= 1.5 / d; return (float)(n * x * x + 0.75); }
		if (x < 2.5 / d) { x -= 2.25 / d; return (float)(n * x * x + 0.9375); }
		x -= 2.625 / d;
		return (float)(n * x * x + 0.984375);
	}
}
