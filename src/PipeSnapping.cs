/*
 * Marked to run in edit mode, but it declares no members.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PipeSnapping : MonoBehaviour
{
}
