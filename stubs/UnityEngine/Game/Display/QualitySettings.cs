// Stand-in for UnityEngine's QualitySettings (Unity is not available here): Unity's default quality levels and the chosen one.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static readonly string[] Levels = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int level = Levels.Length - 1;

        public static string[] names
        {
            get { return (string[])Levels.Clone(); }
        }

        public static int GetQualityLevel()
        {
            return level;
        }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
        {
            if (index >= 0 && index < Levels.Length)
            {
                level = index;
            }
        }

        internal static void ResetState()
        {
            level = Levels.Length - 1;
        }
    }
}
