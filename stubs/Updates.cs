// Stands in for the Norrovia platform (Norrovia.Updates): database updates that the host applies.
using System.Collections.Generic;
using System.IO;
using Norrovia.Core;
using Norrovia.Data;

namespace Norrovia.Updates
{
    /// <summary>
    /// Provides the updates of a module.
    /// </summary>
    public abstract class UpdateProvider
    {
        public abstract IEnumerable<Update> GetUpdates();
    }

    /// <summary>
    /// An update that the host applies.
    /// </summary>
    public abstract class Update
    {
        public abstract void Apply();
    }

    /// <summary>
    /// An update that runs SQL.
    /// </summary>
    public class SqlUpdate : Update
    {
        private readonly UpdateProvider provider;
        private readonly string checkSql;

        private SqlUpdate(UpdateProvider provider, string checkSql)
        {
            this.provider = provider;
            this.checkSql = checkSql;
        }

        /// <summary>
        /// Returns an update that, where <paramref name="checkSql"/> counts 0, runs the provider's schema script:
        /// the embedded resource of the provider's assembly named after its type, with ".sql".
        /// </summary>
        public static Update InitializeDatabase(UpdateProvider provider, string checkSql)
        {
            return new SqlUpdate(provider, checkSql);
        }

        public override void Apply()
        {
            var check = new CommandBuilder();
            check.Add(checkSql);
            if (Converter.ToInt32(Database.ExecuteScalar(check)) != 0)
            {
                return;
            }

            var type = provider.GetType();
            using (var reader = new StreamReader(type.Assembly.GetManifestResourceStream(type.FullName + ".sql")))
            {
                var script = new CommandBuilder();
                script.Add(reader.ReadToEnd());
                Database.ExecuteNonQuery(script);
            }
        }
    }
}
