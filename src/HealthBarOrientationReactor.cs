/*
 * Fades the linked health bar out whenever device orientation changes while it is active.
 */
using UnityEngine;

public class HealthBarOrientationReactor : OrientationReactor {
	public HealthBar healthBar;

	protected override void HandleOrientationChanged (DeviceOrientation orientation, bool animate) {
		if (healthBar != null && healthBar.gameObject.activeInHierarchy) {
			healthBar.FadeBar(false);
		}
	}
}
