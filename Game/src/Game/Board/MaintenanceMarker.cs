/*
 * Shows a progress ring sprite whose fill is a shader float. On first use the serialized material,
 * if set, goes onto the renderer, and the renderer's material instance is cached. That instance is
 * destroyed with the marker.
 */
using UnityEngine;

namespace Game.Board {
  public class MaintenanceMarker : MonoBehaviour {
    [SerializeField]
    SpriteRenderer progressRing;

    [SerializeField]
    Material progressMaterial;

    Material ringMaterialInstance;

    /// <summary>
    /// Caches the shown state so repeated calls with the same value do nothing.
    /// </summary>
    bool isActive;

    static readonly int Arc2 = Shader.PropertyToID("_Arc2");

    public SpriteRenderer ProgressRing { get { return progressRing; } }

    public void SetProgressActive(bool active) {
      if (progressRing == null) {
        return;
      }
      if (active == isActive) {
        return;
      }
      isActive = active;
      if (active) {
        // Restarts at empty so a reused ring shows no stale fill.
        SetProgressFill(0f);
      }
      progressRing.gameObject.SetActiveWithCheck(active);
    }

    public void SetProgressColor(Color color) {
      if (progressRing == null) {
        return;
      }
      progressRing.color = color;
    }

    public void SetProgressFill(float progress) {
      if (progressRing == null) {
        return;
      }
      EnsureMaterialInstance();
      // For example, 1.4 becomes 1 and -0.2 becomes 0.
      ringMaterialInstance?.SetFloat(Arc2, Mathf.Clamp01(progress));
    }

    void EnsureMaterialInstance() {
      if (ringMaterialInstance != null) {
        return;
      }
      if (progressMaterial != null) {
        progressRing.material = progressMaterial;
      }
      ringMaterialInstance = progressRing.material;
    }

    void OnDisable() {
      // Resetting here lets SetProgressActive(true) take effect after the object is re-enabled.
      isActive = false;
    }

    void OnDestroy() {
      if (ringMaterialInstance != null) {
        Destroy(ringMaterialInstance);
        ringMaterialInstance = null;
      }
    }
  }
}
