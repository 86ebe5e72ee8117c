/*
 * Plain user record with a name, a stored password, active and first-logon flags and a GCRecord;
 * it carries no SQLite or JSON attributes.
 */
namespace CalleRo.Domain.Entidades
{
    public class SecuritySystemUser
    {

        public int SecuritySystemUserId { get; set; }

        public string StoredPassword { get; set; }

        public bool ChangePasswordOnFirstLogon { get; set; }

        public string UserName { get; set; }

        public bool IsActive { get; set; }


        public int GCRecord { get; set; }
    }
}
