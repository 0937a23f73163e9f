// Stand-in for Prime31 PlayGameServices (Google sign-in and leaderboards, not available here): the
// player is never signed in, and the leaderboards show nothing.
using UnityEngine;

namespace Prime31
{
    public static class PlayGameServices
    {
        public static void attemptSilentAuthentication() { Debug.Log("PlayGameServices: sign-in not available"); }
        public static void authenticate() { attemptSilentAuthentication(); }
        public static bool isSignedIn() { return false; }
        public static void showLeaderboards() { }
        public static void submitScore(string leaderboardId, long score) { }
    }
}
