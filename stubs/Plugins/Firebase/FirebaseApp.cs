// Stand-in for the Firebase app core (Firebase, Firebase.Unity.Editor), not the real SDK: the default
// app only keeps the database URL the editor call sets; nothing connects anywhere.
namespace Firebase
{
    public class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp();

        internal string DatabaseUrl;
    }
}

namespace Firebase.Unity.Editor
{
    public static class FirebaseEditorExtensions
    {
        public static void SetEditorDatabaseUrl(this FirebaseApp app, string url)
        {
            app.DatabaseUrl = url;
        }
    }
}
