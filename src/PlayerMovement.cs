/*
 * Controls the first-person player while GameManager has it enabled. It handles mouse look, WASD
 * movement, jumping, mask switching and firing, with the attack pattern chosen by the colour of
 * the worn mask. Q and E switch between two masks: the last picked-up attack mask, kept in
 * m_currentWeaponMask, and Blue. Blue has no attack but allows jumping in mid-air. Walking into a
 * mask on layer 9 wears it and makes it the new attack mask.
 */
using UnityEngine;

public class PlayerMovement : MonoBehaviour
{
	[SerializeField] private float m_movementSpeed = 2f;
    [SerializeField] private float m_turnSpeed = 1f;
	[SerializeField] private float m_jumpforce = 10f;
    [SerializeField] private GameObject m_fireballPrefab;
	[SerializeField] private MagicMask m_mask;

	private bool m_updatePlayer;
    private Rigidbody m_rb;
	private Vector2 m_localEuler = Vector2.zero;
	/// <summary>
	/// Holds the attack mask to return to with Q. It starts as Red and is replaced on each pickup.
	/// </summary>
	private MaskType m_currentWeaponMask = MaskType.Red;

	/// <summary>
	/// This reads the mask actually worn, which may be Blue while m_currentWeaponMask still holds
	/// an attack colour.
	/// </summary>
	private MaskType m_currentMask => m_mask.MaskType;

	public void SetPlayerActive(bool active)
	{
        // Active play locks and hides the cursor, and inactive states free it for the menu.
        Cursor.lockState = active ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !active;

		m_updatePlayer = active;
	}

    private void Awake()
	{
		m_mask.ActivateMask(m_currentWeaponMask);
        m_rb = GetComponent<Rigidbody>();

		Vector3 euler = transform.rotation.eulerAngles;
        m_localEuler.x = euler.x;
        m_localEuler.y = euler.y;
	}

	private void Update()
	{
		if (!m_updatePlayer)
			return;

        // Actions come before rotation, so shots this frame use the previous frame's facing.
        PlayerActions();
        RotatePlayer();
		MovePlayer();

	}

	private void MovePlayer()
	{
		Vector3 axis = Vector3.zero;
		// When both keys of a pair are held, W wins over S and A wins over D.
		if(Input.GetKey(KeyCode.W))
		{
			axis.z = 1f;
		}
		else if(Input.GetKey(KeyCode.S))
		{
            axis.z = -1f;
        }

		if (Input.GetKey(KeyCode.A))
		{
			axis.x = -1f;
		}
		else if (Input.GetKey(KeyCode.D))
		{
			axis.x = 1f;
		}

        if(axis.x != 0f && axis.z != 0f)
        {
            // Diagonal input (1, 0, 1) becomes about (0.707, 0, 0.707), so moving diagonally is no
            // faster than moving straight.
            axis = axis.normalized;
        }

        // Forward is flattened and renormalized, so looking up or down does not slow walking or
        // lift the player.
        Vector3 moveDirection = transform.forward;
        moveDirection.y = 0f;

        transform.Translate(moveDirection.normalized * m_movementSpeed * axis.z * Time.deltaTime,Space.World);

        transform.Translate(transform.right * m_movementSpeed * axis.x * Time.deltaTime, Space.World);
	}

	private void RotatePlayer()
    {
        // Horizontal rotation (around the Y-axis)
        m_localEuler.x += Input.GetAxis("Mouse X") * (m_turnSpeed * Time.fixedDeltaTime);


        // Yaw wraps back into the 0–360 range.
        if (m_localEuler.x < 0.0f)
        {
            m_localEuler.x += 360.0f;
        }
        else if (m_localEuler.x > 360.0f)
        {
            m_localEuler.x -= 360.0f;
        }

        // Vertical rotation (around the X-axis)
        m_localEuler.y -= Input.GetAxis("Mouse Y") * (m_turnSpeed * Time.fixedDeltaTime);
        // Pitch is clamped to ±90 so the view cannot flip over.
        if (m_localEuler.y < -90.0f)
        {
            m_localEuler.y = -90.0f;
        }
        else if (m_localEuler.y > 90.0f)
        {
            m_localEuler.y = 90.0f;
        }

        // Apply the rotation to the transform
        transform.rotation = Quaternion.Euler(m_localEuler.y, m_localEuler.x, 0f);
    }

	private void PlayerActions()
	{
		if(Input.GetKeyDown(KeyCode.Space))
		{
			PlayerJump();
		}

        if(Input.GetKeyDown(KeyCode.Q))
		{
			m_mask.ActivateMask(m_currentWeaponMask);
		}
        if(Input.GetKeyDown(KeyCode.E))
        {
			m_mask.ActivateMask(MaskType.Blue);
        }
		if(Input.GetKeyDown(KeyCode.Mouse0))
		{
			UseMask();
		}
	}

	private void PlayerJump()
	{
		// Without Blue, a jump needs ground: a ray down at most 1 unit must hit a collider on
		// layer 10. Blue skips the check, so the player can jump repeatedly in the air.
		if(m_currentMask != MaskType.Blue)
		{
			Ray ray = new Ray(transform.position, Vector3.down);
			int layerMask = 1 << 10;
			if (Physics.Raycast(ray, 1f, layerMask))
			{
				m_rb.AddForce(Vector3.up * m_jumpforce, ForceMode.Impulse);
			}
		}
		else
        {
            m_rb.AddForce(Vector3.up * m_jumpforce, ForceMode.Impulse);
        }
		
	}

    private void UseMask()
    {
		// Blue and None have no case, so clicking while wearing them fires nothing.
		switch(m_currentMask)
		{
			case MaskType.Red:
				UseRedMask();
				break;

			case MaskType.Green:
                UseGreenMask();
                break;

			case MaskType.Cyan:
                UseCyanMask();
                break;

			case MaskType.Purple:
                UsePurpleMask();
                break;
		}
	}

	private void UseRedMask()
	{
		Vector3 dir = transform.forward;
		dir.y += 0.3f;
        // A single ball spawns one unit ahead, aimed 0.3 up from facing, with force 1.
        FireBall(transform.position + transform.forward, dir, 1f);
	}

    private void UseGreenMask()
    {
        Vector3 pos = transform.position + transform.forward;
        Vector3 dir = transform.forward;
		Vector3 right = transform.right;

        dir.y += 0.5f;

        // Three balls spread sideways. On level ground the side directions are about 1.5 long
        // against 1.12 for the centre, so the side balls fly harder (impulse 0.75 against 0.56).
        FireBall(pos, dir, 0.5f);
        FireBall(pos + right / 5f, dir + right, 0.5f);
        FireBall(pos - right / 5f, dir - right, 0.5f);
    }

    private void UseCyanMask()
    {
        Vector3 dir = transform.forward;
        dir.y += 0.1f;
        // A nearly flat shot with force 4, giving the longest throw of the patterns.
        FireBall(transform.position + transform.forward, dir, 4f);
    }

    private void UsePurpleMask()
    {
        Vector3 pos = transform.position + transform.forward; 
        Vector3 dir = transform.forward;
		Vector3 right = transform.right;

		// Six balls: two through the centre at different heights, two angled half a right vector
		// outward and two a full right vector outward. Each pair's start point is shifted sideways
		// to match.
		Vector3 dir00 = new Vector3(dir.x, dir.y + 0.5f, dir.z);
		Vector3 dir10 = new Vector3(dir.x, dir.y + 0.2f, dir.z);
		Vector3 dir20 = new Vector3(dir.x, dir.y + 0.4f, dir.z) + right / 2f;
		Vector3 dir30 = new Vector3(dir.x, dir.y + 0.1f, dir.z) + right;
		Vector3 dir21 = new Vector3(dir.x, dir.y + 0.4f, dir.z) - right / 2f;
		Vector3 dir31 = new Vector3(dir.x, dir.y + 0.1f, dir.z) - right;

		float force = 1f;

		FireBall(pos, dir00, force);
		FireBall(pos, dir10, force);
		
		FireBall(pos + right / 7f, dir20, force);
		FireBall(pos - right / 7f, dir21, force);
		
        FireBall(pos + right / 5f, dir30, force);
        FireBall(pos - right / 5f, dir31, force);
    }

	private void FireBall(Vector3 position, Vector3 direction, float force)
	{
		// Position is set before launch, because LaunchFireBall activates the ball and applies its
		// impulse at once.
		GameObject go = Instantiate(m_fireballPrefab);
		go.transform.position = position;
		go.GetComponent<FireBall>().LaunchFireBall(direction, force);
	}

	private void OnCollisionEnter(Collision collision)
	{
		// Only colliders on layer 9 that carry a MagicMask count as pickups. The pickup's type is
		// both worn and stored as the Q mask before the pickup is destroyed.
		if(collision.gameObject.layer == 9)
		{
			if(collision.gameObject.TryGetComponent(out MagicMask mask))
			{
				m_mask.ActivateMask(mask.MaskType);
				m_currentWeaponMask = mask.MaskType;
				mask.PickUpMask();
			}
		}
	}
}
