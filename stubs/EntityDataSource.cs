// Stand-in for System.Web.UI.WebControls.EntityDataSource (System.Web.Entity), which Mono does not have:
// a data source control over the table EntitySetName of the database that ConnectionString names
// ("name=X": the connection string X of web.config and its DbProviderFactories provider), with a Where
// clause in the Entity SQL form "it.FIELD = @PARAMETER" whose WhereParameters are kept across postbacks.
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Web.UI.WebControls
{
    [ParseChildren(true), PersistChildren(false)]
    public class EntityDataSource : DataSourceControl
    {
        EntityDataSourceView view;

        public string ConnectionString { get; set; }
        /// <summary>
        /// DefaultContainerName is never read in this stub, whereas the real control uses it to
        /// locate the entity container.
        /// </summary>
        public string DefaultContainerName { get; set; }
        public string EntitySetName { get; set; }
        public string Where { get; set; }
        public bool EnableInsert { get; set; }
        public bool EnableUpdate { get; set; }
        public bool EnableDelete { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ParameterCollection WhereParameters { get; } = new ParameterCollection();

        protected override DataSourceView GetView(string viewName)
        {
            return view ?? (view = new EntityDataSourceView(this));
        }

        protected override ICollection GetViewNames()
        {
            return new[] { "DefaultView" };
        }

        protected override void TrackViewState()
        {
            base.TrackViewState();
            ((IStateManager)WhereParameters).TrackViewState();
        }

        protected override object SaveViewState()
        {
            return new Pair(base.SaveViewState(), ((IStateManager)WhereParameters).SaveViewState());
        }

        protected override void LoadViewState(object savedState)
        {
            Pair state = (Pair)savedState;
            base.LoadViewState(state.First);
            ((IStateManager)WhereParameters).LoadViewState(state.Second);
        }

        internal DbCommand Command(string commandText, IDictionary parameters)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[ConnectionString.Replace("name=", "")];
            DbProviderFactory factory = DbProviderFactories.GetFactory(settings.ProviderName);
            DbConnection connection = factory.CreateConnection();
            connection.ConnectionString = settings.ConnectionString;
            connection.Open();
            DbCommand cmd = connection.CreateCommand();
            cmd.CommandText = string.Format(commandText, EntitySetName);
            foreach (DictionaryEntry entry in parameters)
            {
                DbParameter parameter = cmd.CreateParameter();
                parameter.ParameterName = "@" + entry.Key;
                parameter.Value = entry.Value ?? DBNull.Value;
                cmd.Parameters.Add(parameter);
            }
            return cmd;
        }
    }

    public class EntityDataSourceView : DataSourceView
    {
        EntityDataSource owner;

        public EntityDataSourceView(EntityDataSource owner) : base(owner, "DefaultView")
        {
            this.owner = owner;
        }

        public override bool CanInsert { get { return owner.EnableInsert; } }
        public override bool CanUpdate { get { return owner.EnableUpdate; } }
        public override bool CanDelete { get { return owner.EnableDelete; } }

        int Execute(string commandText, IDictionary parameters)
        {
            using (DbCommand cmd = owner.Command(commandText, parameters))
            using (cmd.Connection)
            {
                return cmd.ExecuteNonQuery();
            }
        }

        static string Pairs(IDictionary values, string separator)
        {
            return string.Join(separator, values.Keys.Cast<string>().Select(key => key + " = @" + key));
        }

        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            // The Where text runs as plain SQL with every "it." prefix removed, unlike the real
            // control, which evaluates it as Entity SQL against the entity model.
            string where = string.IsNullOrEmpty(owner.Where) ? "" : " where " + Regex.Replace(owner.Where, @"\bit\.", "");
            IOrderedDictionary parameters = owner.WhereParameters.GetValues(HttpContext.Current, owner);
            DataTable table = new DataTable(owner.EntitySetName);
            using (DbCommand cmd = owner.Command("select * from {0}" + where, parameters))
            using (cmd.Connection)
            using (DbDataReader reader = cmd.ExecuteReader())
            {
                table.Load(reader);
            }
            // Rows come back as a DataView over a DataTable, not as the entity objects the real
            // control returns.
            return table.DefaultView;
        }

        protected override int ExecuteInsert(IDictionary values)
        {
            return Execute(string.Format("insert into {{0}} ({0}) values (@{1})", string.Join(", ", values.Keys.Cast<string>()),
                string.Join(", @", values.Keys.Cast<string>())), values);
        }

        protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
        {
            OrderedDictionary parameters = new OrderedDictionary();
            foreach (DictionaryEntry entry in values.Cast<DictionaryEntry>().Concat(keys.Cast<DictionaryEntry>()))
            {
                parameters[entry.Key] = entry.Value;
            }
            return Execute("update {0} set " + Pairs(values, ", ") + " where " + Pairs(keys, " and "), parameters);
        }

        protected override int ExecuteDelete(IDictionary keys, IDictionary oldValues)
        {
            return Execute("delete from {0} where " + Pairs(keys, " and "), keys);
        }
    }
}
