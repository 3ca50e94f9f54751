/*
 * Sets a fireball projectile in motion with a single physics impulse and plays a randomly chosen
 * launch sound. Its first collision starts a two-second delay, after which the ball is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;


public class FireBall : MonoBehaviour
{
	[SerializeField] private List<AudioResource> m_fireSounds;
	[SerializeField] private AudioSource m_audioSource;

	private float m_lifeTime = 20f;
	private bool m_timer = true, m_markedForDestruction = false;


	public void LaunchFireBall(Vector3 direction, float force)
	{
		gameObject.SetActive(true);
		// Force is applied once as an impulse, and the direction is not normalized. A longer
		// direction vector therefore launches the ball harder.
		GetComponent<Rigidbody>().AddForce(direction * force, ForceMode.Impulse);

		// Random.Range with int arguments excludes the upper bound, so any entry in m_fireSounds
		// can be picked. The list must not be empty.
		m_audioSource.resource = m_fireSounds[Random.Range(0, m_fireSounds.Count)];
		m_audioSource.Play();
	}

	private void Update()
	{
		if (m_timer)
		{
			m_timer = false;
			m_lifeTime -= Time.deltaTime;
			if (m_lifeTime < 0f)
			{
				m_markedForDestruction = true;
			}
		}

		if (m_markedForDestruction)
		{
			m_markedForDestruction = false;
			Destroy(gameObject);
		}
	}

	private System.Collections.IEnumerator DestroyBall()
	{
		yield return new WaitForSeconds(2f);
		m_markedForDestruction = true;
	}

	private void OnCollisionEnter(Collision collision)
	{
		// The ball stays alive and keeps bouncing for two seconds after it first touches anything.
		StartCoroutine(DestroyBall());
	}
}
