/*
 * Plain data holders for groups: Group carries a key and name, while OrgGroup adds a numeric id
 * and default flag.
 */
namespace lorvaNia
{
    public class Group
    {

        public string Groupkey { get; set; }
        public string Groupname { get; set; }

    }

    public class OrgGroup
    {

        public int Groupid { get; set; }
        public string Groupkey { get; set; }
        public string Groupname { get; set; }


        public bool DefaultGroup { get; set; }
    }

}
