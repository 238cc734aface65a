/*
 * Generic base for table-mapped entities. On construction it reads the type's Table attribute to
 * learn its table name, which GetAll uses to read rows through GetData with an optional filter and
 * SqlParameters. Save hands the given value to a Save extension.
 */
using lantaFen.Resources.Class.Extensions;
using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Linq;

namespace lantaFen.Resources.Class
{
    public class Repositorio<T> where T : class, new()
    {
        #region | Construtores |

        /// <summary>
        /// Reflection runs on every construction, including the throwaway instance that GetAll
        /// creates.
        /// </summary>
        public Repositorio() { Inicializar(); }

        #endregion

        #region | Propriedades |

        public String Tabela { get; private set; }

        #endregion
        
        #region | Métodos |

        private void Inicializar()
        {
            // If T has no Table attribute, FirstOrDefault yields null and reading .Name throws, so
            // every T must be annotated.
            Tabela = ((TableAttribute)typeof(T).GetCustomAttributes(typeof(TableAttribute), false).FirstOrDefault()).Name;
        }

        #region | Select |

        public static IEnumerable<T> GetAll(String filter = null, params SqlParameter[] parametros)
        {
            // A temporary instance is created only to read the table name.
            return new List<T>().GetData(new Repositorio<T>().Tabela,filter, parametros);
        }

        #endregion

        #region | Insert / Update |

        /// <summary>
        /// Salva um registro no banco de dados
        /// </summary>
        public void Save(T value, String[] keys = null)
        {
            try
            {
                // This acts on value, not on this instance. Financeiro passes the same object as
                // both.
                value.Save(keys);
            }
            catch(Exception ex)
            {
                // Callers receive a plain Exception with only the original message; the original
                // type, inner exception and stack trace are not kept.
                throw new Exception(ex.Message);
            }
        }

        #endregion
                
        #endregion
    }
}
