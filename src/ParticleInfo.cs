/*
 * Unity component that tags its game object with one GameParticleType value.
 */
using UnityEngine;

public class ParticleInfo : MonoBehaviour
{
    public GameParticleType ParticleType;
}
