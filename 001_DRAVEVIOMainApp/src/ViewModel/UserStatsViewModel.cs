/*
 * Shows a user's points and career points, plus a level and a level image derived from the points.
 * Setting Points recomputes Level from the PointsLevels thresholds, and a change of level
 * recomputes the image index. Each step raises a change notification only when its value actually
 * differs. The image list is built once, lazily, from the ImageLevels setting and shared by all
 * instances.
 */
using DRAVEVIO.Commons.Mvvm;
using DRAVEVIO.MainApp.Properties;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace DRAVEVIO.MainApp.ViewModel
{
    /// <summary>
    /// User Stats View Model
    /// </summary>
    public sealed class UserStatsViewModel : ContentViewModel
    {
        /// <summary>
        /// Shared across instances and built on first access to LevelImages, so the setting is read
        /// once per process.
        /// </summary>
        private static readonly Lazy<List<Uri>> levelImages = new Lazy<List<Uri>>(() => LoadLevelImages());

        private int points;
        private int level;
        private int levelImageIndex;
        private int careerPoints;

        /// <summary>
        /// Creates a new instance of the <c>UserStatsViewModel</c> class.
        /// </summary>
        public UserStatsViewModel() : this(-1)
        {
        }
        /// <summary>
        /// Creates a new instance of the <c>UserStatsViewModel</c> class.
        /// </summary>
        /// <param name="points">The user's points.</param>
        public UserStatsViewModel(int points) : base("User Stats")
        {
            // The field starts at 0, so passing 0 skips the setter and leaves Level and the image
            // index at 0. The default -1 always runs it.
            Points = points;
        }

        /// <summary>
        /// Gets the user's points.
        /// </summary>
        public int Points
        {
            get { return points; }
            private set
            {
                if (value != points)
                {
                    points = value;
                    OnPropertyChanged("Points");
                    // One Points assignment can raise Points, Level and LevelImage notifications
                    // in turn.
                    Level = ComputeLevel();
                }
            }
        }

        /// <summary>
        /// Gets the user's level.
        /// </summary>
        public int Level
        {
            get { return level; }
            private set
            {
                if (value != level)
                {
                    level = value;
                    OnPropertyChanged("Level");
                    LevelImageIndex = ComputeLevelImageIndex();
                }
            }
        }

        /// <summary>
        /// Gets the path to the level image.
        /// </summary>
        public Uri LevelImage
        {
            // Needs at least one ImageLevels entry; ComputeLevelImageIndex keeps the index within
            // the list.
            get { return LevelImages[LevelImageIndex]; }
        }

        /// <summary>
        /// Gets the total points earned in all contexts
        /// </summary>
        public int CareerPoints
        {
            get { return careerPoints; }
            private set
            {
                if (value != careerPoints)
                {
                    careerPoints = value;
                    OnPropertyChanged("CareerPoints");
                }
            }
        }

        private static List<Uri> LevelImages
        {
            get { return levelImages.Value; }
        }

        private int LevelImageIndex
        {
            get { return levelImageIndex; }
            set
            {
                if (value != levelImageIndex)
                {
                    levelImageIndex = value;
                    // Notifies LevelImage rather than this private index, because only the derived
                    // Uri is bound.
                    OnPropertyChanged("LevelImage");
                }
            }
        }
        
        /// <summary>
        /// Updates the view model with the specified information.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <param name="careerPoints">The points of all contests.</param>
        public void Update(int points, int careerPoints)
        {
            Points = points;
            CareerPoints = careerPoints;
        }

        private static List<Uri> LoadLevelImages()
        {
            var levels = Settings.Default.ImageLevels;

            var images = new List<Uri>();
            foreach (string level in levels)
            {
                try
                {
                    // Tries a pack URI naming the blaze assembly first; if the level string makes
                    // that malformed, a relative Uri is used instead.
                    images.Add(new Uri("pack://application:,,,/blaze;" + level));
                }
                catch (UriFormatException)
                {
                    images.Add(new Uri("blaze/" + level, UriKind.Relative));
                }
            }
            return images;
        }

        private int ComputeLevel()
        {
            int levelPoints = 0;
            int level = 0;
            StringCollection levels = Settings.Default.PointsLevels;
            // Counts thresholds reached, in list order, and stops at the first one above Points.
            // With thresholds 0, 100 and 500, 250 points give level 2 and -1 points give 0. An
            // unparsable entry counts as 0, so any non-negative score passes it.
            foreach (string points in levels)
            {
                int.TryParse(points, out levelPoints);
                if (Points < levelPoints)
                    break;
                level++;
            }
            return level;
        }

        private int ComputeLevelImageIndex()
        {
            // Clamps to the last image: with 3 images, level 5 gives index 2.
            return (Level < LevelImages.Count) ? Level : LevelImages.Count - 1;
        }
    }
}
