/*
 * Holds parameter sets for three sharpening strengths. The three differ only in Sigma (0.5, 0.75
 * and 1) and share every other value. Each factory call returns a new object, so a caller may
 * change it without affecting other callers.
 */
namespace Helpers.Classes
{
    public class SharpenSettings
    {
        public double Sigma { get; set; }
        public double X1 { get; set; }
        public double Y2 { get; set; }
        public double Y3 { get; set; }
        public double M1 { get; set; }
        public double M2 { get; set; }

        public static SharpenSettings CreateLowSettings()
        {
            return new SharpenSettings()
            {
                Sigma = 0.5,
                X1 = 2,
                Y2 = 10,
                Y3 = 20,
                M1 = 0,
                M2 = 2.5,
            };
        }

        public static SharpenSettings CreateMediumSettings()
        {
            return new SharpenSettings()
            {
                Sigma = 0.75,
                X1 = 2,
                Y2 = 10,
                Y3 = 20,
                M1 = 0,
                M2 = 2.5,
            };
        }

        public static SharpenSettings CreateHighSettings()
        {
            return new SharpenSettings()
            {
                Sigma = 1,
                X1 = 2,
                Y2 = 10,
                Y3 = 20,
                M1 = 0,
                M2 = 2.5,
            };
        }
    }
}
