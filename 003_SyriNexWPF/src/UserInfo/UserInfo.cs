/*
 * A user who may post links in the channel. A UserInfo is a temporary permission: iTime is the
 * number of seconds left, and its UserInfoUI counts it down. A PermanentUserInfo keeps the
 * permission until it is removed; the bot stores those in its config (Newtonsoft builds them
 * back through the constructor, whose parameters carry the property names).
 */
namespace SyriNex.WPF.UserInfo
{
    public class UserInfo
    {
        public string sName { get; }
        public int iTime { get; set; }
        public Uri xImage { get; }

        public UserInfo(string sName, int iTime, Uri xImage)
        {
            this.sName = sName;
            this.iTime = iTime;
            this.xImage = xImage;
        }
    }

    public class PermanentUserInfo : UserInfo
    {
        public PermanentUserInfo(string sName, int iTime, Uri xImage) : base(sName, iTime, xImage) { }
    }
}
