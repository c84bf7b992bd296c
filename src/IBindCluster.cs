/*
 * Implementers bind or unbind everything together; the static CurrentBound is settable only from
 * implementing types.
 */
using Unity.Netcode;
using UnityEngine;

public interface IBindCluster
{
    public static IBindCluster CurrentBound { get; protected set; }

    public void BindAll();

    public void UnbindAll();
    
}
