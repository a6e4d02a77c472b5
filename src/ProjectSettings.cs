/// <summary>
/// Holds two internal static string-to-int dictionaries shared across the assembly.
/// </summary>
internal class ProjectSettings
{        
    #region INTERNAL
    internal static System.Collections.Generic.Dictionary<string, int> OfuscationNoSaltHashSHA512;

    internal static System.Collections.Generic.Dictionary<string, int> SaltSize;
    #endregion INTERNAL
}
