/*
 * Serializable reference that points at the ClientData asset for loading.
 */
using DLC;
using System;

namespace DalleNia
{    
    [Serializable]
    public class ClientDataRef : ObjectRef<ClientData>
    {
    }
}
