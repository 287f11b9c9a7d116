/*
 * Keeps the camera's viewport at targetAspect by shrinking and centring its normalized rect,
 * leaving bars on two sides; Start caches the Camera and applies the crop once.
 */
using UnityEngine;

/// <summary>
/// Pillarbox/letterbox الكاميرا خليك دائماً 16:9.
/// </summary>
[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class CameraCrop : MonoBehaviour
{
    private Camera _camera;

    public Vector2 targetAspect = new Vector2(16, 9);

    void Start()
    {
        _camera = GetComponent<Camera>();
        UpdateCrop();
    }

    public void UpdateCrop()
    {
        float screenAspect = (float)Screen.width / Screen.height;
        float targetR = targetAspect.x / targetAspect.y;

        if (Mathf.Approximately(screenAspect, targetR))
        {
            // الشاشة نفس النسبة
            _camera.rect = new Rect(0, 0, 1, 1);
        }
        else if (screenAspect > targetR)
        {
            // الشاشة أعرض - pillarbox (على الجانبين)
            float width = targetR / screenAspect;
            // Centres the band; e.g. a 21:9 screen against 16:9 gives width 1.778/2.333 ≈ 0.762,
            // so x ≈ 0.119 on each side.
            float x = (1f - width) / 2f;
            _camera.rect = new Rect(x, 0, width, 1);
        }
        else
        {
            // الشاشة أطول - letterbox (فوق وتحت)
            float height = screenAspect / targetR;
            // Height is below 1 here, so y centres the bars above and below.
            float y = (1f - height) / 2f;
            _camera.rect = new Rect(0, y, 1, height);
        }
    }
}
