/*
 * Empty PropertyAttribute that carries no data and serves only as a field marker.
 */
using UnityEngine;

public class ForceBindClusterAttribute : PropertyAttribute
{
  
}
