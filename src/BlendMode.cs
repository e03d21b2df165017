/// <summary>
/// Six blend modes; declaration order sets each value, Copy being zero.
/// </summary>
public enum BlendMode {
    Copy,
    Multiply,
    MultiplyDouble,
    Add,
    AddSmoooth,
    Blend
}
