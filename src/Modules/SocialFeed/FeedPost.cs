namespace TropicalMod.Modules.SocialFeed
{
    /// <summary>Um post no feed. Curtidas sobem até LikesTarget com easing.</summary>
    public class FeedPost
    {
        public string Handle;
        public string Text;
        /// <summary>
        /// Always at least 12. Likes eases up to it over 4 s.
        /// </summary>
        public long LikesTarget;
        public long Likes;
        /// <summary>
        /// Game.GameTime in milliseconds.
        /// </summary>
        public int CreatedAt;
        public bool Negative; // morte/prisão: risadas, não curtidas
    }
}
