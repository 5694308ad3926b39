using Azure.Core;

namespace syreren.Utils.Mails
{
    public class GlobalConstants
    {
        /// <summary>
        /// Static fields are evaluated once, when the type is first used.
        /// </summary>
        public static string GoalTrackerBaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The current directory depends on how the process was started and can differ from the
        /// base directory.
        /// </summary>
        public static string GoalTrackerCurrentDirectory = Directory.GetCurrentDirectory();

        /// <summary>
        /// Template paths resolve under the build output folder, so template files must be copied
        /// there.
        /// </summary>
        public static string TemplatesBaseDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Utils", "Templates");

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalConstants"/> class.
        /// </summary>
        public GlobalConstants()
        { }
    }
}
