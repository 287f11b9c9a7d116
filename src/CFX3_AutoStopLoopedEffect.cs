/*
 * Counts down effectDuration seconds from each enable, then stops the particle system with its
 * children and turns off any CFX3_Demo_Translate on the object.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX3_AutoStopLoopedEffect: MonoBehaviour
{
	public float effectDuration = 2.5f;
	private float d;

	void OnEnable()
	{
		d = effectDuration;
	}

	void Update()
	{
		if(d > 0)
		{
			d -= Time.deltaTime;

			if(d <= 0.0f)
			{
				GetComponent<ParticleSystem>().Stop(true);
				CFX3_Demo_Translate dt = gameObject.GetComponent<CFX3_Demo_Translate>();
				if(dt != null)
				{
					dt.enabled = false;
				}
			}
		}
	}
}
