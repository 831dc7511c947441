/*
 * Moves this object each frame toward the player plus a lead of velocity times m_HRatio and
 * m_VRatio. It closes m_MoveSpeed × deltaTime of the gap, about a twelfth per frame at speed 5 and
 * 60 fps.
 */
using UnityEngine;

public class CameraTarget : MonoBehaviour
{
    [SerializeField] private Gravity m_Grav;
    private Transform _playerTransform;
    private Transform _actualTarget;
    [SerializeField] private float m_MoveSpeed;
    [SerializeField] private float m_HRatio;
    [SerializeField] private float m_VRatio;

    private void Start()
    {
        _playerTransform = m_Grav.transform;
        _actualTarget = _playerTransform;
    }

    private void Update()
    {
        transform.position = Vector3.Lerp(
            transform.position,
            _actualTarget.position + new Vector3(m_Grav.VelocityH * m_HRatio, m_Grav.Velocity * m_VRatio),
            m_MoveSpeed * Time.deltaTime);
    }
}
