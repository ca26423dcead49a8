// The BurlyUtilitiesNamespace namespace TheMermaids names; none of its utilities are used by the game's scripts.
namespace BurlyUtilitiesNamespace { }
