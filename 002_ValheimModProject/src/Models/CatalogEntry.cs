/*
 * Describes one browsable game entry; Search joins name, id and kind with spaces into one string
 * to match against.
 */
using UnityEngine;

namespace ValheimModProject.Models
{
public sealed class CatalogEntry
{
    public string Id;
    public string Name;
    public string Kind;
    public GameObject Prefab;
    public Sprite Icon;
    public ItemDrop.ItemData Item;
    public Character Creature;
    public Piece Piece;

    public string Search { get { return Name + " " + Id + " " + Kind; } }
}
}
