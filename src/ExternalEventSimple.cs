/// <summary>
/// Callback type taking two strings, p_evt then p_data, and returning nothing.
/// </summary>
public delegate void ExternalEventSimple( string p_evt, string p_data );
