/*
 * Wraps a SqlConnectionStringBuilder so the database connection string can be set as one string
 * and read back as its parsed parts, either through typed read-only properties or by enumerating
 * key/value pairs. The ConnectionString setter is the only way to change the state, and every
 * other property is derived from it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace IXSALIA.TMWeb.ConfigurationTool.TimeMasterWebConfiguration.Configuration.Database
{
    public class ConnectionStringConfiguration : IEnumerable<ConnectionStringKeyValuePair>
    {
        /// <summary>
        /// Created empty in the constructor, so until ConnectionString is set every property
        /// returns the builder's defaults.
        /// </summary>
        private readonly SqlConnectionStringBuilder connectionStringBuilder;

        public ConnectionStringConfiguration()
        {
            this.connectionStringBuilder = new SqlConnectionStringBuilder();
        }
                
        public IEnumerator<ConnectionStringKeyValuePair> GetEnumerator()
        {
            foreach (object connectionStringPart in this.connectionStringBuilder)
            {
                // Entries that are not KeyValuePair<string, object> are skipped. Each value is
                // read through the builder's indexer by key rather than taken from the pair.
                if (connectionStringPart is KeyValuePair<string, object> valuePair)
                {
                    yield return new ConnectionStringKeyValuePair()
                    {
                        Key = valuePair.Key,
                        Value = this.connectionStringBuilder[valuePair.Key],
                    };
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public string ConnectionString
        {
            get
            {
                return this.connectionStringBuilder.ConnectionString;
            }
            set
            {
                // The builder parses the string here and throws on unknown keywords;
                // ReadConnectionStringsConfigAsync catches and logs that case.
                this.connectionStringBuilder.ConnectionString = value;
            }
        }

        public string DataSource
        {
            get { return this.connectionStringBuilder.DataSource; }
        }

        public string InitialCatalog
        {
            get { return this.connectionStringBuilder.InitialCatalog; }
        }

        public bool IntegratedSecurity
        {
            get { return this.connectionStringBuilder.IntegratedSecurity; }
        }

        public string UserId
        {
            get { return this.connectionStringBuilder.UserID; }
        }

        public string Password
        {
            get { return this.connectionStringBuilder.Password; }
        }
    }
}
