/*
 * Paints randomly shaded colour splats into floor textures below a world position, with baseTex
 * paired by index to the colliders in floorMColl. Awake caches the splat texture's pixels in
 * splatCols and fills textures 0 to 2 with baseTexCol, so baseTex needs at least three entries.
 * splatHere raycasts down, turns the hit's texture coordinate into pixels and blends one channel
 * of the cached splat into that floor's texture.
 */
using UnityEngine;

public class DecalManager : MonoBehaviour {

	public static DecalManager Inst;

	public Texture2D[] baseTex;
	public MeshCollider[] floorMColl;
	public Color baseTexCol;

	public LayerMask splatLayer;
	public Texture2D splatTex;

	public float shadeChange;
	public float alphaFactor;

	Color[,] splatCols;

	void Awake () {
		Inst = this;

		if (splatTex != null) {
			// splatCols is indexed [x, y], column first, the same order GetPixel takes.
			splatCols = new Color[splatTex.width, splatTex.height];
			for (int i = 0; i < splatTex.height; i++) {
				for (int j = 0; j < splatTex.width; j++) {
					splatCols [j, i] = splatTex.GetPixel (j, i);
				}
			} 
		}


		resetTexture (0);
		resetTexture (1);
		resetTexture (2);
	}

	public void resetTexture(int texID) {
		for (int i = 0; i < baseTex[texID].height; i++) {
			for (int j = 0; j < baseTex[texID].width; j++) {
				baseTex [texID].SetPixel (j, i, baseTexCol);
			}
		}
		// Apply uploads the pixel edits to the GPU; without it the reset would not show.
		baseTex [texID].Apply ();
	}
	
	public void splatHere(Vector3 deathPos, Color thisColour) {

		if (GameFlowManager.Inst.floorDecalsON) {
			RaycastHit hit;
			// The ray is deathPos.y + 2 long, so it reaches down to world height -2.
			if (Physics.Raycast(deathPos, Vector3.down, out hit, deathPos.y + 2f, splatLayer)) {
				Renderer rend = hit.transform.GetComponent<Renderer>();
				MeshCollider meshCollider = hit.collider as MeshCollider;
				int thisFloor = -1;
				// If several entries hold the same collider, the last index wins.
				for (int i = 0; i < floorMColl.Length; i++) {
					if (meshCollider == floorMColl [i]) {
						thisFloor = i;
					}
				}

				if (rend == null || rend.sharedMaterial == null || baseTex == null || splatTex == null || meshCollider == null || thisFloor == -1) {
					return;
				} 

				// Unity fills textureCoord only for mesh colliders, which the check above
				// requires.
				Vector2 pixelUV = hit.textureCoord;
				// Only y is clamped; a u of 0.5 on a 512-wide texture gives pixel x 256.
				pixelUV.y = Mathf.Clamp (pixelUV.y, 0.1f, 0.9f);
				pixelUV.x *= baseTex[thisFloor].width;
				pixelUV.y *= baseTex[thisFloor].height;

				// The chosen colour channel of the splat serves as its mask, so one texture gives
				// four shapes.
				int channel = UnityEngine.Random.Range (0, 4);

				float shadeShift = UnityEngine.Random.Range (-shadeChange, shadeChange);

				// The += also shifts the caller's copy of thisColour, then all three channels move
				// by the same shadeShift so the hue is kept and only the shade changes.
				Color splatColour = new Color (thisColour.r += shadeShift, 
					thisColour.g += shadeShift, 
					thisColour.b += shadeShift, 
					1f);

				// These centre the splat on the hit: pixel x 256 with a 64-wide splat paints
				// columns 224 to 287.
				int loopStartY = Mathf.RoundToInt (pixelUV.y - (splatTex.height / 2));
				int loopStartX = Mathf.RoundToInt (pixelUV.x - (splatTex.width / 2));

				int ranRot = Random.Range (0, 4);

				int splatX = 0;

				int splatXStart = 0;
				int splatY = 0;
				int splatXStep = 1;

				int splatYStep = 1;

				// splatXStep walks columns forward or backward and splatYStep walks rows, so the four
				// cases give the splat's flip variants; reversed columns start from width - 1.
				switch (ranRot) {
				case 0: 
					splatX = 0;
					splatXStart = 0;
					splatY = 0;
					splatXStep = 1;
					splatYStep = 1;
					break;
				case 1: 
					splatX = splatTex.width - 1;
					splatXStart = splatTex.width - 1;
					splatY = 0;
					splatXStep = -1;
					splatYStep = 1;
					break;
				case 2: 
					splatX = 0;
					splatXStart = 0;
					splatY = splatTex.height - 1;
					splatXStep = 1;
					splatYStep = -1;
					break;
				case 3: 
					splatX = splatTex.width - 1;
					splatXStart = splatTex.width - 1;
					splatY = splatTex.height - 1;
					splatXStep = -1;
					splatYStep = -1;
					break;
				default: 
					splatX = 0;
					splatXStart = 0;
					splatY = 0;
					splatXStep = 1;
					splatYStep = 1;
					break;
				}

				for (int y = loopStartY; y < loopStartY + splatTex.height; y++) {
					for (int x = loopStartX; x < loopStartX + splatTex.width; x++) {

						float pixAlpha = 0;

						switch (channel) {
						case 0:
							pixAlpha = splatCols [splatX, splatY].r;
							break;
						case 1:
							pixAlpha = splatCols [splatX, splatY].g;
							break;
						case 2:
							pixAlpha = splatCols [splatX, splatY].b;
							break;
						case 3:
							pixAlpha = splatCols [splatX, splatY].a;
							break;
						default:
							pixAlpha = splatCols [splatX, splatY].r;
							break;
						}

						// Zero-mask pixels are skipped; otherwise a mask of 0.8 with alphaFactor
						// 0.5 becomes 0.4, giving 40% splat colour and 60% floor.
						if (pixAlpha != 0) {
							pixAlpha *= alphaFactor;

							Color basePix = baseTex [thisFloor].GetPixel (x, y);
							Color blendPix = (splatColour * pixAlpha) + (basePix * (1f - pixAlpha));

							baseTex [thisFloor].SetPixel (x, y, blendPix);
						}

						splatX += splatXStep;

					}
					// Rewinding the column each row keeps splatX inside the cached splat.
					splatX = splatXStart;
					splatY += splatYStep;
				}
				// A single Apply after the loops uploads all blended pixels together.
				baseTex [thisFloor].Apply ();
			}

		}

	}

}
