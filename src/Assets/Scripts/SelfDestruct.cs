/*
 * Destroys its GameObject once the length given to SetTimeout has passed. Until SetTimeout is
 * called, the -1 sentinel keeps the object alive. For example, SetTimeout(2) at time 10 destroys
 * it on the first frame after time 12.
 */
using UnityEngine;
using UnityEngine.UI;

public class SelfDestruct : MonoBehaviour
{
	private float Timeout = -1;
	private float Length = 1;

	public void SetTimeout(float F)
	{
		this.Length = F;
		this.Timeout = Time.time;
	}

	void Update()
	{
		if(this.Timeout == -1)
		{
			return;
		}
		
		if((Time.time - this.Timeout) / this.Length > 1.0f)
		{
			GameObject.Destroy(this.gameObject);
		}
	}
}
