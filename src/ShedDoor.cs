/// <summary>
/// The chicken shed's door, opened from the village and from inside the shed; it opens, closes
/// and leads on as any door.
/// </summary>
public class ShedDoor : Door { }
