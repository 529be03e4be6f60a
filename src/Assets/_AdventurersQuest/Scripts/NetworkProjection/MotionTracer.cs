/*
 * Records the object's path as position and rotation samples. Update takes a sample only when the
 * object has moved and more than UpdateRate seconds have passed since the last sample. Each sample
 * calls Redraw, which destroys the previous trail child and creates a new one carrying a
 * MeshFilter and a renderer using TraceMaterial.
 */
using UnityEngine;
using System.Collections.Generic;

public class MotionTracer : MonoBehaviour 
{
	public Material TraceMaterial;

	Vector3[] Outline;

	public float UpdateRate = 1f;

	List<TravelLog> m_Path = new List<TravelLog>();
	/// <summary>
	/// Starting at -1 lets the first movement be sampled almost at once. For example, at Time.time
	/// 0.5 with UpdateRate 1, (0.5 + 1) / 1 = 1.5, which exceeds 1.
	/// </summary>
	float m_LastUpdate = -1f;
	Vector3 m_LastPosition = Vector3.zero;
	Vector3 m_OriginalUp = Vector3.zero;
	GameObject m_Trail;

	void Start()
	{
		m_LastPosition = transform.position;
		m_OriginalUp = transform.up;
	}

	void GenerateOutline()
	{
		if (m_Path.Count < 2)
			return;

		Vector3 p1 = m_Path[0].Position - m_Path[1].Position;
		Vector3 p2 =  m_Path[1].Position - m_Path[0].Position;


		Matrix4x4 P = Matrix4x4.Ortho(-1, 1, 1, -1, 0.1f, 1000f);
		Matrix4x4 T = Matrix4x4.TRS(p1, Quaternion.LookRotation(p2.normalized, m_OriginalUp), Vector3.one);

		Matrix4x4 test = P * T;
	}

	void Redraw()
	{
		if (m_Trail != null)
			Destroy(m_Trail);
		GameObject go = m_Trail = new GameObject();
		go.name = gameObject.name + " Trail";
		go.transform.SetParent(transform);
		go.transform.position = Vector3.zero;
		go.transform.rotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;
		MeshFilter f = go.AddComponent<MeshFilter>();
		MeshRenderer mr = go.AddComponent<MeshRenderer>();
		mr.material = TraceMaterial;

		if (Outline == null)
		{
			GenerateOutline();
		}
			
	}

	void Update()
	{
		// m_LastPosition only advances when a sample is taken, so movement during the wait still
		// counts as moved.
		if (transform.position != m_LastPosition)
		{
			if ((Time.time - m_LastUpdate)/UpdateRate > 1f)
			{
				m_Path.Add(new TravelLog(transform));
				m_LastUpdate = Time.time;
				m_LastPosition = transform.position;
				Redraw();
			}	
		}
	}

	class TravelLog
	{
		public Vector3 Position;
		public Quaternion Orientation;

		public TravelLog(Transform T)
		{
			Position = T.position;
			Orientation = T.rotation;
		}
	}
}
