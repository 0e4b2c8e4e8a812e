/*
 * Tints a particle system's start color from GameManager's palette, with inspector checkboxes
 * choosing which palette entries to use. Start caches the main module and its authored alpha, then
 * runs a coroutine that waits for the palette, snapshots it in SetUp, and writes either one solid
 * color or a random-color gradient with one band per chosen entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PFXLocalColor : MonoBehaviour {

	/*
	 * Example: If you want the effect to match the ball color, turn on the
	 * "Use Ball Color" checkbox. If you want the color to match the hole color,
	 * just check the "Use Hole Color one"
	 */
	[SerializeField]
	private bool useBallColorA;
	[SerializeField]
	private bool useBallColorB;
	[SerializeField]
	private bool useHoleColor;
	[SerializeField]
	private bool useAccentColor;
	[SerializeField]
	private bool useFxColor;
	[SerializeField]
	private bool useTextColor;

	private Color ballColorA;
	private Color ballColorB;
	private Color holeColor;
	private Color accentColor;
	private Color fxColor;
	private Color textColor;

	/// <summary>
	/// useColors and allColors are parallel arrays in the same order, so index i pairs a checkbox
	/// with its color.
	/// </summary>
	private bool[] useColors;
	private Color[] allColors;
	private ParticleSystem.MainModule mainModule;
	private float alpha;

	void Start () 
	{
		mainModule = GetComponent<ParticleSystem> ().main;
		// The authored alpha is kept so the single-color path can restore it after a palette color
		// replaces the start color.
		alpha = mainModule.startColor.color.a;
		SetColor ();
	}

	void SetUp()
	{
		ballColorA = GameManager.INSTANCE.BallColorA;
		ballColorB = GameManager.INSTANCE.BallColorB;
		holeColor = GameManager.INSTANCE.HoleColor;
		accentColor = GameManager.INSTANCE.AccentColor;
		fxColor = GameManager.INSTANCE.FxColor;
		textColor = GameManager.INSTANCE.TextColor;

		useColors = new bool[] {useBallColorA, useBallColorB, useHoleColor, useAccentColor,
			useFxColor, useTextColor};
		allColors = new Color[] {ballColorA, ballColorB, holeColor, accentColor, 
			fxColor, textColor};
	}

	public void SetColor()
	{
		StartCoroutine (SetColorCR ());
	}

	private IEnumerator SetColorCR()
	{
		// Polls once per frame, so SetUp only reads the palette once it is ready.
		while (!GameManager.INSTANCE.ColorsReady) {
			yield return null;
		}
		SetUp ();
		int numberOfColorsUsed = 0;
		for (int i = 0; i < useColors.Length; i++) {
			if (useColors [i]) {
				numberOfColorsUsed++;
			}
		}
		if (numberOfColorsUsed > 1) {
			List<Color> colorsInUse = new List<Color> ();
			// Each chosen color gets an equal share of the gradient, e.g. three colors give 1/3
			// each.
			float percentage = 1.0f / ((float)numberOfColorsUsed);
			for (int i = 0; i < allColors.Length; i++) {
				if (useColors [i]) {
					colorsInUse.Add (allColors [i]);
				}
			}
			ParticleSystem.MinMaxGradient minMaxGradient = new Gradient ();
			// RandomColor mode samples a random point of the gradient for each particle, so
			// particles take colors from across the bands.
			minMaxGradient.mode = ParticleSystemGradientMode.RandomColor;
			Gradient gradient = new Gradient ();
			// First and last colors get one key each and middle ones get two; for three colors at
			// 1/3 the keys sit at 0.333, 0.343, 0.667 and 0.677, which is 3*2-2 = 4 keys.
			GradientColorKey[] keys = new GradientColorKey[numberOfColorsUsed*2 - 2];

			int j = 0;
			for (int i = 0; i < colorsInUse.Count; i++) {
				if (i == 0) {
					keys [j] = new GradientColorKey (colorsInUse [i], percentage);
					j++;
				} else if (i == colorsInUse.Count - 1) {
					// The 0.01 offset leaves only a short blend after the previous key, so
					// neighbouring bands change sharply.
					keys [j] = new GradientColorKey (colorsInUse [i], percentage*i + 0.01f);
					j++;
				} else {
					keys [j] = new GradientColorKey (colorsInUse [i], percentage*i + 0.01f);
					j++;
					keys [j] = new GradientColorKey (colorsInUse [i], percentage * (i+1));
					j++;
				}
			}

			gradient.SetKeys (keys,
				new GradientAlphaKey [] {
					new GradientAlphaKey (1.0f, 0.0f), new GradientAlphaKey (1.0f, 1.0f)
				});

			minMaxGradient.gradient = gradient;
			mainModule.startColor = minMaxGradient;
		} else {
			// With no checkbox set the color stays white, and in every case alpha is reset to the
			// cached value.
			Color color = Vector4.one;
			if (useBallColorA) {
				color = ballColorA;
			} else if (useBallColorB) {
				color = ballColorB;
			} else if (useHoleColor) {
				color = holeColor;
			} else if (useAccentColor) {
				color = accentColor;
			} else if (useFxColor) {
				color = fxColor;
			} else if (useTextColor) {
				color = textColor;
			}
			color.a = alpha;
			mainModule.startColor = color;
		}
	}

}
