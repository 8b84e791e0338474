/*
 * Resolves version-dependent game members once, when the class is first used, preferring the newer
 * signature and falling back to the older one. Each wrapper throws a clear missing-member error
 * when neither signature exists, and checks the resolved parameter count to build the matching
 * argument list.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace ValheimModProject.Core
{
public static class GameApi
{
    const BindingFlags InstanceMembers =
        BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    private static readonly PropertyInfo pointer =
        typeof(ZInput).GetProperty("pointerPosition", BindingFlags.Public | BindingFlags.Static) ??
        typeof(ZInput).GetProperty("mousePosition", BindingFlags.Public | BindingFlags.Static);
    private static readonly MethodInfo changed =
        Find(typeof(Inventory), "Changed", typeof(bool), typeof(bool)) ??
        Find(typeof(Inventory), "Changed");
    private static readonly MethodInfo queue =
        Find(typeof(Smelter), "QueueOre", typeof(string), typeof(bool)) ??
        Find(typeof(Smelter), "QueueOre", typeof(string));
    private static readonly MethodInfo creator =
        Find(typeof(Piece), "SetCreator", typeof(long), typeof(Splatform.PlatformUserID)) ??
        Find(typeof(Piece), "SetCreator", typeof(long));
    /// <summary>
    /// Matches the exact parameter types given and only instance members; with no types it finds
    /// just the parameterless overload, and it returns null when nothing matches.
    /// </summary>
    private static MethodInfo Find(Type type, string name, params Type[] arguments)
    {
        return type.GetMethod(
            name,
            InstanceMembers,
            null,
            arguments,
            null
        );
    }

    public static Vector3 PointerPosition
    {
        get
        {
            if (pointer == null) throw new MissingMemberException(
                "Valheim's pointer-position API is unavailable."
            );
            return (Vector3)pointer.GetValue(null, null);
        }
    }

    public static void InventoryChanged(Inventory inventory)
    {
        if (changed == null) throw new MissingMethodException(
            "Valheim's inventory-change API is unavailable."
        );
        // The two-parameter overload receives false for both flags.
        changed.Invoke(inventory, changed.GetParameters().Length == 0 ? null : new object[] { false, false });
    }

    public static void QueueOre(Smelter smelter, string name)
    {
        if (queue == null) throw new MissingMethodException(
            "Valheim's production-queue API is unavailable."
        );
        // The newer overload is given true as its second argument.
        queue.Invoke(smelter, queue.GetParameters().Length == 1 ? new object[] { name } : new object[] { name, true });
    }

    public static void SetCreator(Piece piece, Player player)
    {
        if (creator == null) throw new MissingMethodException(
            "Valheim's building-ownership API is unavailable."
        );
        // The older overload needs only the player id.
        if (creator.GetParameters().Length == 1) { creator.Invoke(piece, new object[] { player.GetPlayerID() }); return; }
        Splatform.ILocalUser localUser = Splatform.PlatformManager.DistributionPlatform.LocalUser;
        // The newer overload also needs the platform user, so building ownership fails while none
        // is available.
        if (localUser == null) throw new InvalidOperationException(
            "The local platform user is not ready for building ownership."
        );
        creator.Invoke(piece, new object[] { player.GetPlayerID(), localUser.PlatformUserID });
    }
}
}
