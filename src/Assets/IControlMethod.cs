using UnityEngine;

// A way of steering the camera that ControlSystem switches between.
public interface IControlMethod
{
	void DisableController();
	void EnableController();
	void Sync();
	void LookAt(Vector3 V);
	void SetRotation(Quaternion Q);
}
