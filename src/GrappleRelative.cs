/*
 * Networked marker that GrappleHand prefers as its grapple anchor.
 */
using Unity.Netcode;
public class GrappleRelative : NetworkBehaviour
{
}
