/*
 * Represents a zodiac sign by its name, picks bundled white and black icon files for that name,
 * and compares signs by name instead of by reference.
 */
using System;
using PropertyChanged;
using Xamarin.Forms;

namespace alvaza.Models
{
    [AddINotifyPropertyChangedInterface]
    public class Horoscope
    {
        /// <summary>
        /// Matched case-sensitively against eleven English sign names in the getters below, and any
        /// other value, including null or different casing, falls through to the Virgo icons.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// File names follow the lowercase sign name plus "_white.png" ("Leo" gives
        /// "leo_white.png"), loaded through ImageSource.FromFile from the platform's bundled
        /// images, with a new ImageSource built on each read.
        /// </summary>
        public ImageSource ImageWhite
        {
            get
            {
                if (Name == "Aquarius")
                {
                    return ImageSource.FromFile("aquarius_white.png");
                }
                if (Name == "Aries")
                {
                    return ImageSource.FromFile("aries_white.png");
                }
                if (Name == "Cancer")
                {
                    return ImageSource.FromFile("cancer_white.png");
                }
                if (Name == "Capricorn")
                {
                    return ImageSource.FromFile("capricorn_white.png");
                }
                if (Name == "Gemini")
                {
                    return ImageSource.FromFile("gemini_white.png");
                }
                if (Name == "Leo")
                {
                    return ImageSource.FromFile("leo_white.png");
                }
                if (Name == "Libra")
                {
                    return ImageSource.FromFile("libra_white.png");
                }
                if (Name == "Pisces")
                {
                    return ImageSource.FromFile("pisces_white.png");
                }
                if (Name == "Sagittarius")
                {
                    return ImageSource.FromFile("sagittarius_white.png");
                }
                if (Name == "Scorpio")
                {
                    return ImageSource.FromFile("scorpio_white.png");
                }
                if (Name == "Taurus")
                {
                    return ImageSource.FromFile("taurus_white.png");
                }
                
                // Virgo has no check of its own, so it and every unmatched name, such as "virgo"
                // in lowercase or null, end here.
                return ImageSource.FromFile("virgo_white.png");
            }
        }
        
        /// <summary>
        /// Mirrors ImageWhite branch for branch with "_black.png" files, so a sign added to only
        /// one getter shows Virgo's icon in the other colour.
        /// </summary>
        public ImageSource ImageBlack
        {
            get
            {
                if (Name == "Aquarius")
                {
                    return ImageSource.FromFile("aquarius_black.png");
                }
                if (Name == "Aries")
                {
                    return ImageSource.FromFile("aries_black.png");
                }
                if (Name == "Cancer")
                {
                    return ImageSource.FromFile("cancer_black.png");
                }
                if (Name == "Capricorn")
                {
                    return ImageSource.FromFile("capricorn_black.png");
                }
                if (Name == "Gemini")
                {
                    return ImageSource.FromFile("gemini_black.png");
                }
                if (Name == "Leo")
                {
                    return ImageSource.FromFile("leo_black.png");
                }
                if (Name == "Libra")
                {
                    return ImageSource.FromFile("libra_black.png");
                }
                if (Name == "Pisces")
                {
                    return ImageSource.FromFile("pisces_black.png");
                }
                if (Name == "Sagittarius")
                {
                    return ImageSource.FromFile("sagittarius_black.png");
                }
                if (Name == "Scorpio")
                {
                    return ImageSource.FromFile("scorpio_black.png");
                }
                if (Name == "Taurus")
                {
                    return ImageSource.FromFile("taurus_black.png");
                }
                
                // Same Virgo fallback as the white icon.
                return ImageSource.FromFile("virgo_black.png");
            }
        }

        /// <summary>
        /// Horoscopes with the same Name are equal, so a sign can be found in a list by name alone.
        /// When the names differ, or obj is null or no Horoscope, the reference check that follows
        /// returns false, because the same object always has the same Name.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The as cast gives null for a null or non-Horoscope argument, so the name check is
            // skipped for those instead of throwing.
            var item = obj as Horoscope;
            // Two Horoscopes whose Names are both null also count as equal, because string ==
            // treats two nulls as equal.
            if (item != null && Name == item.Name)
            {
                return true;
            }

            return base.Equals(obj);
        }
    }
}
