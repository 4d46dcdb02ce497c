/*
 * Holds one resident record as mutable fields behind plain get/set properties: a numeric id, a
 * name with a name type, two flags, and suite, floor and building text. No property validates or
 * transforms what it stores.
 */
namespace PelviRio
{
    class Resident
    {
        private long m_resId;
        private string m_name = "";
        /// <summary>
        /// Defaults to "P"; neither constructor sets it, so it changes only through the nameType
        /// setter.
        /// </summary>
        private string m_nameType = "P";
        private bool m_priority;
        private bool m_package;
        /// <summary>
        /// The location strings start empty rather than null, so reading them before any assignment
        /// yields "".
        /// </summary>
        private string m_suite = "";
        private string m_floor = "";
        private string m_building = "";

        /// <summary>
        /// Only the id is required here; the name stays empty until it is set.
        /// </summary>
        public Resident(long id)
        {
            m_resId = id;
        }

        public Resident(long id, string name)
        {
            m_resId = id;
            m_name = name;
        }

        public long resId
        {
            get { return m_resId; }
            set { m_resId = value; }
        }

        public string name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string nameType
        {
            get { return m_nameType; }
            set { m_nameType = value; }
        }

       public bool priority
        {
            get { return m_priority; }
            set { m_priority = value; }
        }

        public bool package
        {
            get { return m_package; }
            set { m_package = value; }
        }

        public string suite
        {
            get { return m_suite; }
            set { m_suite = value; }
        }

        public string floor
        {
            get { return m_floor; }
            set { m_floor = value; }
        }

        public string building
        {
            get { return m_building; }
            set { m_building = value; }
        }
    }
}
