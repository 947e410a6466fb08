using UnityEngine;

/// <summary>
/// Holder for the list of tracked people that OrbitalUI refers to in the inspector.
/// </summary>
public class PeopleList : MonoBehaviour
{
}
