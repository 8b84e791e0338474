/*
 * Names the three places an item can be sent: the inventory, the player's feet or the crosshair.
 */
using ValheimModProject.Features;
using ValheimModProject.Core;
using ValheimModProject.Models;
using ValheimModProject.Shared;

namespace ValheimModProject.Services
{
public enum ItemDestination { Inventory, Feet, Crosshair }
}
