using System;
using UnityEngine;
using UnityEngine.UI;

namespace GalneZa.Pebble.Client.UI {
	public class AnimateUVs : MonoBehaviour {
		
		public float Speed = 1f;
		public float DirectionX = 0.4f;
		public float DirectionY = 0.05f;
		
		public float YSinAmplitude = 0.15f;
		public float YSinPeriod = 1f;
		
		RawImage image;
		
		float offsetX, offsetY;
		
		void Start () {
			
			// Randomize speed a bit
			float range = 0.25f * Speed;
			// Spreads speed by plus or minus 12.5 percent: with Speed 1 the range is 0.25, so the
			// result falls between 0.875 and 1.125.
			Speed += -range/2 + range * UnityEngine.Random.value;
			
			image = GetComponent<RawImage>();
			
			// Randomize starting offset
			offsetX = UnityEngine.Random.value;
			// Random start offsets keep several scrolling backgrounds from lining up.
			offsetY = UnityEngine.Random.value;
		}
		
		void Update () {
			
			// Get the bounds of the UV rect from our rect transform
			RectTransform myTransform = image.rectTransform;
			// UV size equals rect size over texture size, so the texture tiles at its native pixel
			// scale; for example a 512 wide rect on a 256 texture gives 2.
			float uvX = myTransform.rect.width / image.mainTexture.width;
			float uvY = myTransform.rect.height / image.mainTexture.height;
			
			// Update and apply UV offsets which ultimately just creates a movement
			offsetX += Time.deltaTime * DirectionX * -1f * Speed;
			// The negation makes positive Direction values scroll the image toward positive screen
			// directions.
			offsetY += Time.deltaTime * DirectionY * -1f * Speed;
			
			// Optional sin offset
			float offsetYSine = Mathf.Sin(Time.time * 2f * Mathf.PI / YSinPeriod) * YSinAmplitude;
			// The sine bob is added only at draw time and never stored in offsetY, so it stays
			// bounded by YSinAmplitude instead of drifting.
			image.uvRect = new Rect(0f + offsetX, 0f + offsetY + offsetYSine, uvX, uvY);
		}
	}
}
