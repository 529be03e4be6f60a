/*
 * Pairs a target AreaOfEffect with a forwards or backwards direction flag.
 */
using UnityEngine;

public class AOEConnection : MonoBehaviour 
{
	public AreaOfEffect Target;
	public ConnectionDir Dir;
	public enum ConnectionDir
	{
		forwards,
		backwards
	}
}
