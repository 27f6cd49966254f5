using UnityEngine;

/// <summary>
/// Scrolls the main texture vertically from the game clock, so the offset grows without bound; at
/// 10 s and speed 0.2 it is 2.0.
/// </summary>
public class scrollingtexture : MonoBehaviour
{
    private Renderer rend;
    public float scrollSpeed = 0.2f;

    // Use this for initialization
    void Start()
    {
        rend = GetComponent<Renderer>();
    }

    // Update is called once per frame
    void Update()
    {
        float offset = Time.time * scrollSpeed;
        rend.material.SetTextureOffset("_MainTex", new Vector2(0, offset));
    }
}
