/*
 * Defines the mask colours and the wearable mask object that shows them through a VFX graph.
 * ActivateMask sets both the gameplay type and the colours. DropMask turns the mask into a loose
 * physics body that destroys itself after five seconds. PickUpMask removes it at once when the
 * player takes it.
 */
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;


public enum MaskType
{
	None,
	Red,
	Green,
	Blue,
	Cyan,
	Purple,
	/// <summary>
	/// Rainbow has the explicit value 99, and the earlier members count up from 0.
	/// </summary>
	Rainbow = 99,
}


public class MagicMask : MonoBehaviour
{
	private ExposedProperty m_baseColor = "Mask Color";
	private ExposedProperty m_emissionColor = "Mask Emission";
	[SerializeField] private VisualEffect m_maskEffect;
	[SerializeField] private BoxCollider m_collider;
	[SerializeField] private Rigidbody m_rb;

	private MaskType m_maskType;
	private float m_maskStayTimer = 5f;
    private bool m_fadeMaskAway = false;

	public MaskType MaskType => m_maskType;

	public void ActivateMask(MaskType mask)
	{
		m_maskType = mask;

		// None, Rainbow and any other type without a case keep white with exposure 2.2.
		Color baseCol = Color.white, emissiveCol = Color.white;
		float exposure = 2.2f;

		switch (mask)
		{
			case MaskType.Red:
				{
					baseCol = Color.red;
					emissiveCol = Color.red;
					exposure = 4.1f;
				}
				break;

			case MaskType.Blue:
				{
					baseCol = Color.blue;
					emissiveCol = Color.blue;
					exposure = 5.1f;
				}
				break;

			case MaskType.Green:
				{
					baseCol = Color.green;
					emissiveCol = Color.green;
					exposure = 4.1f;
				}
				break;

			case MaskType.Cyan:
				{
					baseCol = Color.cyan;
					emissiveCol = Color.cyan;
					exposure = 3.5f;
				}
				break;

			case MaskType.Purple:
				{
					baseCol = new Color32(65,0,255,255);
					emissiveCol = baseCol;
					exposure = 4.1f;
				}
				break;
		}

		// Exposure is measured in stops, so 4.1 gives an intensity of about 17.1 and turns red
		// emission into (17.1, 0, 0). Alpha becomes 1.
		float intensity = Mathf.Pow(2f, exposure);
		emissiveCol = new Color(emissiveCol.r * intensity, emissiveCol.g * intensity, emissiveCol.b * intensity);

		m_maskEffect.SetVector4(m_baseColor, baseCol);
		m_maskEffect.SetVector4(m_emissionColor, emissiveCol);
	}

	public void DropMask()
	{
		// Enabling the collider and non-kinematic physics lets the mask fall and lets the player
		// bump into it to pick it up.
		m_collider.enabled = true;
		m_rb.isKinematic = false;
        m_fadeMaskAway = true;
	}

    public void PickUpMask()
    {
        Destroy(gameObject);
    }

	private void Update()
	{
		if (!m_fadeMaskAway)
			return;

		m_maskStayTimer -= Time.deltaTime;
		if (m_maskStayTimer < 0f)
			Destroy(gameObject);
	}
}
