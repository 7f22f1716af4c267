
/*
 * Holds one user's name together with three flags saying whether that user may add, delete or
 * edit, all set once through the constructor.
 */
namespace MileDor.Bot.Twitch
{
    public class PrivilegedProfil
    {
        public string sUsername { get; set; } 
        public bool bCanAdd { get; set; }
        public bool bCanDel { get; set; }
        public bool bCanEdit { get; set; }

        public PrivilegedProfil(string sUsername, bool bCanAdd, bool bCanDel, bool bCanEdit)
        {
            this.sUsername = sUsername;
            this.bCanAdd = bCanAdd;
            this.bCanDel = bCanDel;
            this.bCanEdit = bCanEdit;
        }
    }
}
