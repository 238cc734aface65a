/*
 * Maps SQL Server rows to objects and objects to rows by matching the public properties declared
 * on a type to column names. GetData builds a SELECT, creates a new T for each row and converts
 * each non-null column to the property's type. Save reads the table's schema, binds each non-null,
 * non-identity property as a named parameter and runs an INSERT. Both open their own
 * SqlHelper.SqlDb from the server, database and credentials held in XMLConfiguracoes.
 */
using calviFen.StandAlone.Resources.Class;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace lantaFen.Resources.Class.Extensions
{
    public static class SqlExtensions
    {
        /// <summary>
        /// Returns a new list built from the query, and the incoming sequence is otherwise not
        /// read. Tabela and Filtro go into the statement text exactly as given.
        /// </summary>
        public static IEnumerable<T> GetData<T>(this IEnumerable<T> value, String Tabela, String Filtro = null, params SqlParameter[] Parametros) where T : class, new()
        {
            String sql = String.Format("SELECT * FROM {0}", Tabela);
            XMLConfiguracoes xmlDados = new XMLConfiguracoes();
            SqlHelper.SqlDb basedados = new SqlHelper.SqlDb(value.GetType().Name, xmlDados.Servidor, xmlDados.NomeBanco, xmlDados.Usuario, xmlDados.Senha, 120);

            var l = new List<T>();

            try
            {
                var item = new T();

                // The filter is appended verbatim after WHERE, so it must already be valid SQL;
                // its values come as Parametros.
                if (!String.IsNullOrWhiteSpace(Filtro))
                {
                    sql = String.Format("{0} WHERE {1}", sql, Filtro);
                }
                // DeclaredOnly leaves out properties inherited from base classes, so a property is
                // filled only if T itself declares it.
                var itensClasse = item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).ToList();

                var command = basedados.CnBanco.CreateCommand();

                command.CommandText = sql;
                command.Parameters.AddRange(Parametros);

                using (IDataReader reader = basedados.ExecuteReader(command))
                {
                    while (reader.Read())
                    {
                        // Each row gets a fresh instance, so list entries never share state, and a
                        // NULL column leaves that property at its default.
                        item = new T();

                        foreach (var itemClasse in itensClasse)
                        {
                            try
                            {
                                // GetOrdinal finds the column by the property's name, so a
                                // property with no matching column in the result fails here and
                                // ends the whole read.
                                if (!reader.IsDBNull(reader.GetOrdinal(itemClasse.Name)))
                                {
                                    // Convert.ChangeType cannot target Nullable<>, so the
                                    // underlying type is used. For example, an int? property with
                                    // a column value of 5 becomes ChangeType(5, typeof(int)), and
                                    // the boxed int is then assigned to the property.
                                    Type tipo = Nullable.GetUnderlyingType(itemClasse.PropertyType) ?? itemClasse.PropertyType;

                                    itemClasse.SetValue(item, Convert.ChangeType(reader[itemClasse.Name], tipo), null);
                                }
                            }
                            catch (Exception ex)
                            {

                                throw new Exception(String.Format("Erro ao tentar setar o valor '{0}' no campo '{1}': Descrição do Erro: {2}", reader[itemClasse.Name].ToString(), itemClasse.Name, ex.Message));
                            }

                        }
                        l.Add(item);

                    }
                }

                value = l.AsEnumerable();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            return value.AsEnumerable();
        }

        /// <summary>
        /// Writes the object as a row of the table its [Table] attribute names, its values as
        /// parameters; returns whether a row was written.
        /// </summary>
        public static Boolean Save<T>(this T value, params String[] keys)
        {
            Boolean retorno = false;
            XMLConfiguracoes xmlDados = new XMLConfiguracoes();
            SqlHelper.SqlDb basedados = new SqlHelper.SqlDb(value.GetType().Name, xmlDados.Servidor, xmlDados.NomeBanco, xmlDados.Usuario, xmlDados.Senha, 120);

            SqlCommand command = basedados.CnBanco.CreateCommand();

            try
            {
                var itensClasse = GetAllProperties(value.GetType()).ToList();

                // The type must carry a [Table] attribute naming the table, or First throws and
                // the error reaches the outer catch.
                String tabela = ((TableAttribute)value.GetType().GetCustomAttributes(typeof(TableAttribute), false).First()).Name;
                var colunas = SqlHelper.ObterEsquemaDaTabela(command.Connection, tabela).Rows.Cast<DataRow>().ToList();
                var campos = new List<String>();

                foreach (var item in itensClasse)
                {
                    try
                    {
                        // The identity column and null values are left out of the row.
                        Object valor = item.GetValue(value, null);

                        if (valor != null && !colunas.Any(c => item.Name.Equals(c["ColumnName"]) && (Boolean)c["IsIdentity"]))
                        {
                            campos.Add(item.Name);
                            command.Parameters.AddWithValue("@" + item.Name, valor);
                        }
                    }
                    catch (Exception ex)
                    {

                        throw new Exception(String.Format("Erro ao tentar setar o valor '{0}' no campo '{1}': Descrição do Erro: {2}", item.GetValue(value, null), item.Name, ex.Message));
                    }
                }

                // The column list and the parameter list share one order. For example, properties
                // Id (identity), Nome and Valor give INSERT INTO tabela (Nome, Valor) VALUES
                // (@Nome, @Valor).
                command.CommandText = String.Format("INSERT INTO {0} ({1}) VALUES ({2})", tabela, String.Join(", ", campos), String.Join(", ", campos.Select(c => "@" + c)));
                retorno = command.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                // The connection is closed whether the insert succeeds or throws.
                command.Connection.Close();
            }

            return retorno;
        }


        private static List<PropertyInfo> GetAllProperties(Type item)
        {
            return item.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly).AsEnumerable().ToList();
        }



    }
}
