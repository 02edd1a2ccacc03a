namespace QuavoVan.Common.Example
{
    /// <summary>
    /// Does the host's part: builds a small model through the stand-ins, creates the library's classes as a
    /// plug-in would, plays the user and prints what the library computed.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            PlateModificationExample.Run();
            ProfileNameExample.Run();
            FaceOrientationRebarExample.Run();
            ProfileEditingExample.Run();
            PolygonExample.Run();
            ContextualToolsExample.Run();
            PlacingExample.Run();
        }
    }
}
