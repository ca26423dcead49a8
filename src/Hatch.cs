using UnityEngine;

/// <summary>
/// The hatch between the whale's interior and its hatch room: a door the men climb through,
/// opening and closing with its own animation and sound.
/// </summary>
public class Hatch : Door { }
