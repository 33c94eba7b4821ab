/*
 * Keeps the signed-in member's profile in one lazily created instance, and the static properties
 * forward to its fields. Clear swaps in a fresh instance, so every field returns to its default:
 * member number 0 and strings null.
 */
namespace CaldaNix.Internal
{
    /// <summary>
    /// The signed-in member's profile. Like OrangeGameInfo, every static property reads or writes
    /// the one instance; Clear empties it at sign-out.
    /// </summary>
    internal class PlayerInfo
    {
        private static PlayerInfo instance;
        public static PlayerInfo Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PlayerInfo();
                }
                return instance;
            }
        }

        private long memberNo;
        private string nickname;
        private string photoUrl;
        private string thumbnailUrl;

        /// <summary>
        /// The social fields are instance properties, so they are reached through Instance and are
        /// reset by Clear as well.
        /// </summary>
        public string SocialUserId { get; set; }
        public string SocialName { get; set; }
        public string SocialPhotoURL { get; set; }

        public static long MemberNo
        {
            get { return Instance.memberNo; }
            set { Instance.memberNo = value; }
        }

        public static string Nickname
        {
            get { return Instance.nickname; }
            set { Instance.nickname = value; }
        }

        public static string PhotoUrl
        {
            get { return Instance.photoUrl; }
            set { Instance.photoUrl = value; }
        }

        public static string ThumbnailUrl
        {
            get { return Instance.thumbnailUrl; }
            set { Instance.thumbnailUrl = value; }
        }

        /// <summary>
        /// Clear is an instance method but replaces the static instance. A reference to the old
        /// object kept elsewhere still holds the old values.
        /// </summary>
        public void Clear()
        {
            instance = new PlayerInfo();
        }
    }
}
