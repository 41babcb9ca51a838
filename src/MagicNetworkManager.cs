/*
 * Extends Mirror's NetworkManager without adding or overriding any behaviour.
 */
using Mirror;
using UnityEngine;

public class MagicNetworkManager : NetworkManager
{
}
