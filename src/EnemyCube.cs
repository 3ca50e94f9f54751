/*
 * Drives one enemy that turns toward the player and slides forward each frame, but only while
 * GameManager exists, has a player and has its timer running. On Awake it dresses its MagicMask
 * child in a weighted random colour. A collision with an object tagged FireBall hides the cube,
 * starts the effect's kill state, drops the mask as a loose pickup, plays a sound and arms a
 * three-second countdown before the object is destroyed. Touching the player ends the run through
 * GameManager.KillPlayer.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.VFX;
using UnityEngine.VFX.Utility;


public class EnemyCube : MonoBehaviour
{
	[SerializeField] private ExposedProperty m_baseColor = "Enemy Base Color";
	[SerializeField] private ExposedProperty m_emissionColor = "Enemy Emission Color";
	[SerializeField] private ExposedProperty m_kill = "Kill";
	[SerializeField] private VisualEffect m_enemyEffect;
	[SerializeField] private MagicMask m_mask;
    [SerializeField] private GameObject m_cube;
    [SerializeField] private AudioSource m_audioSource;

	private float m_timer = 3f;
	private bool m_markedForDeath = false;

	private void Awake()
	{
		RandomizeMask();
	}

	private void Update()
	{
		if (GameManager.Instance == null)
			return;

		if (GameManager.Instance.Player == null)
			return;

        if (!GameManager.Instance.RunTimer)
            return;

		FollowPlayer(GameManager.Instance.Player.transform);

        // The death countdown sits after the pause checks, so it only runs while the game timer
        // runs, and a paused enemy never disappears.
        if(m_markedForDeath)
        {
            m_timer -= Time.deltaTime;
            if (m_timer < 0f)
                Destroy(gameObject);
        }
	}

	/// <summary>
	/// A dead enemy keeps its last pose while its effect plays out.
	/// </summary>
	private void FollowPlayer(Transform target)
	{
        if(m_markedForDeath)
        {
            return;
        }

        // Calculate the direction to look at
        Vector3 direction = target.position - transform.position;
        // The look direction always gets a fixed upward y of 0.5, whatever the actual height
        // difference. This only tilts the rotation, because the movement below drops y again.
        direction.y = 0.5f;

        // Get the target rotation
        Quaternion targetRotation = Quaternion.LookRotation(direction, Vector3.up);
        // This turns toward the target by a fraction of Time.deltaTime * 2 of the remaining angle
        // each frame, so the turn is smooth rather than instant.
        transform.rotation = Quaternion.Lerp(transform.rotation,targetRotation,Time.deltaTime * 2f);

        // Movement follows the cube's own, partly turned facing, flattened to the ground plane, at
        // 1.2 units per second. This makes the enemy curve toward the player instead of homing
        // straight in.
        Vector3 moveDirection = transform.forward;
        moveDirection.y = 0f;
        transform.Translate(moveDirection * 1.2f * Time.deltaTime,Space.World);
    }

    private void OnCollisionEnter(Collision collision)
    {
        // This guard stops a second fireball hit from replaying the death effects and dropping the
        // mask again.
        if (m_markedForDeath)
            return;

        if(collision.transform.tag == "FireBall")
        {
            m_cube.SetActive(false);
            m_markedForDeath = true;
            m_enemyEffect.SetUInt(m_kill, 1);
            DropMask();
            m_audioSource.Play();
        }

        if(collision.transform.tag == "Player")
        {
            GameManager.Instance.KillPlayer();
        }
    }

    /// <summary>
    /// Builds a bag of 23 entries and picks one, so Red comes up 10/23, Green 7/23, Cyan 4/23 and
    /// Purple 2/23. Blue is never chosen here.
    /// </summary>
    private void RandomizeMask()
    {
        List<MaskType> masks = new List<MaskType>();
        for(int i = 0; i < 10; i++)
        {
            masks.Add(MaskType.Red);
        }
        for (int i = 0; i < 7; i++)
        {
            masks.Add(MaskType.Green);
        }
        for (int i = 0; i < 4; i++)
        {
            masks.Add(MaskType.Cyan);
        }
        for (int i = 0; i < 2; i++)
        {
            masks.Add(MaskType.Purple);
        }

        var shuffledMasks = masks.OrderBy(x => Random.value).ToList();
        int index = Random.Range(0, shuffledMasks.Count);

        m_mask.ActivateMask(shuffledMasks[index]);
    }

    private void DropMask()
    {
        // The mask is unparented first so it survives when this enemy's GameObject is destroyed
        // three seconds later.
        m_mask.transform.SetParent(null);
        m_mask.DropMask();
    }
}
