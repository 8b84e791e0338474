/*
 * Serializable records for locally kept favourites, recent entries and world-tagged bookmarks;
 * each new bookmark gets a fresh 32-digit hex id.
 */
using System;
using System.Collections.Generic;

namespace ValheimModProject.Models
{
[Serializable]
public sealed class Bookmark
{
    public string Id = Guid.NewGuid().ToString("N");
    public string Name;
    public float X, Y, Z;
    public string Biome;
    public long World;
}

[Serializable]
public sealed class LocalState
{
    public int Schema = 1;
    public List<string> Favorites = new List<string>();
    public List<string> Recent = new List<string>();
    public List<Bookmark> Bookmarks = new List<Bookmark>();
}
}
