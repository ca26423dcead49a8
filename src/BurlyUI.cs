// The BurlyUI namespace BurlyCursor names; none of its UI types are used by the game's scripts.
namespace BurlyUI { }
