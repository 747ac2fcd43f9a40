/*
 * Unity component storing two public integers, Index and OrbitIndex, on its game object.
 */
using UnityEngine;

public class Obstacle : MonoBehaviour
{
    public int Index;
    public int OrbitIndex;
}
