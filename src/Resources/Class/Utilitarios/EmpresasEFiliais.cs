/*
 * Maps the company-branch table and finds the branch matching both a company code and a branch
 * code, each sent as its own SQL parameter.
 */
using System;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Linq;

namespace lantaFen.Resources.Class.Utilitarios
{
    /// <summary>
    /// A branch of a company.
    /// </summary>
    [Table(Name = "TBL_EMPRESAS_FILIAIS")]
    public class EmpresasEFiliais : Repositorio<EmpresasEFiliais>
    {
        public Int32 CD_EMPRESA { get; set; }
        public Int32 CD_FILIAL { get; set; }

        public static EmpresasEFiliais ObterEmpresaEFilial(Int32 cd_Empresa, Int32 cd_Filial)
        {
            // FirstOrDefault returns null when no branch matches.
            return GetAll("CD_EMPRESA = @CD_EMPRESA AND CD_FILIAL = @CD_FILIAL", new SqlParameter("@CD_EMPRESA", cd_Empresa), new SqlParameter("@CD_FILIAL", cd_Filial)).FirstOrDefault();
        }
    }
}
