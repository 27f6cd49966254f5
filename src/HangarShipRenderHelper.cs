/*
 * Once, in Awake, creates a render texture with the RawImage's aspect ratio at full screen width
 * and routes the camera's output into it, so the image shows what the camera sees.
 */
using aldetor.config;
using aldetor.ui;
using UnityEngine;
using UnityEngine.UI;
namespace aldetor
{
	public class HangarShipRenderHelper : MonoBehaviour
    {
       
        public Camera Camera;
        public RawImage Image;

        private RenderTexture renderTexture;

        void Awake()
        {
            int w = Screen.width;
            Vector2 size = Image.rectTransform.rect.size;
            // Height over width of the image rect. A 400 by 200 rect gives r = 0.5, so on a
            // 1080-pixel-wide screen the texture is 1080 by 540 with a 16-bit depth buffer.
            float r = Mathf.Abs(size.y) / Mathf.Abs(size.x);

            float h = w * r;
            
            renderTexture = new RenderTexture(w, (int)h, 16);
            Camera.targetTexture = renderTexture;
            Image.texture = renderTexture;
        }
        
        void Start ()
        {
        
        }
        
        void Update ()
        {
        
        }
    }
}
