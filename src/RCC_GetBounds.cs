using UnityEngine;

public class RCC_GetBounds : MonoBehaviour {
  public static Vector3 GetBoundsCenter(Transform obj) {
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        Bounds bounds = new Bounds();

        // The first eligible renderer's bounds seed the box, because encapsulating into the
        // default Bounds would pull the world origin into the result.
        bool initBounds = false;
        foreach (Renderer renderer in renderers) {
            if (!(renderer is TrailRenderer) && !(renderer is ParticleSystemRenderer)) {
                if (!initBounds) {
                    initBounds = true;
                    bounds = renderer.bounds;
                } else {
                    bounds.Encapsulate(renderer.bounds);
                } //end if
            } //end if
        } //end foreach

        // If no renderer other than trail or particle renderers is found, this returns the default
        // center, the zero vector.
        return bounds.center;

    }

}
