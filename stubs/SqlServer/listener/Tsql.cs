// Stand-in for the ERP's SQL Server: turns the T-SQL the project sends into PostgreSQL statements,
// one per ';', with the call's @parameters as $n.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Listener;

/// <summary>
/// Brackets are dropped rather than turned into double quotes, so unlike SQL Server a bracketed
/// name reaches PostgreSQL unquoted.
/// </summary>
static class Tsql
{
    static readonly Regex Convert102 = new(@"CONVERT\s*\(\s*DATETIME\s*,\s*('(?:[^']|'')*')\s*,\s*102\s*\)", RegexOptions.IgnoreCase);
    static readonly Regex InformationSchema = new(@"\[?\bINFORMATION_SCHEMA\]?\.", RegexOptions.IgnoreCase);
    static readonly Regex Exec = new(@"^\s*EXEC(?:UTE)?\s+([\w.$#]+)\s*(.*?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

    // Stands in the arguments for @@IDENTITY, whose value the session gives when it runs.
    public static readonly object Identity = new();

    // parameters: name without '@' -> value (string, byte[] or null); null for a plain batch.
    public static List<(string Sql, List<object> Args)> Translate(string text, Dictionary<string, object> parameters)
    {
        text = Convert102.Replace(text, "CAST($1 AS TIMESTAMP)");
        text = InformationSchema.Replace(text, "SQLSERVER_INFORMATION_SCHEMA.");

        var statements = new List<(string, List<object>)>();
        var sql = new StringBuilder();
        var args = new List<object>();
        var numbers = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        void Finish()
        {
            var s = Exec.Replace(sql.ToString(), m => "CALL " + m.Groups[1].Value + "(" + m.Groups[2].Value + ")");
            if (s.Trim().Length > 0) statements.Add((s, args));
            sql.Clear();
            args = new List<object>();
            numbers.Clear();
        }

        int n = text.Length, i = 0;
        while (i < n)
        {
            char c = text[i], next = i + 1 < n ? text[i + 1] : '\0';
            int j;
            if (c == '\'' || c == '"')
            {
                for (j = i + 1; j < n; j++)
                    if (text[j] == c) { if (j + 1 < n && text[j + 1] == c) j++; else break; }
                j = Math.Min(j + 1, n);
                sql.Append(text, i, j - i);
            }
            else if (c == '-' && next == '-')
            {
                j = text.IndexOf('\n', i);
                if (j < 0) j = n;
                sql.Append(text, i, j - i);
            }
            else if (c == '/' && next == '*')
            {
                j = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                j = j < 0 ? n : j + 2;
                sql.Append(text, i, j - i);
            }
            else if (c == '[')
            {
                j = text.IndexOf(']', i + 1);
                if (j < 0) j = n;
                sql.Append(text, i + 1, j - i - 1);
                j++;
            }
            else if (c == '@')
            {
                bool global = next == '@';
                int start = i + (global ? 2 : 1);
                for (j = start; j < n && (char.IsLetterOrDigit(text[j]) || text[j] is '_' or '#' or '$'); j++) { }
                string name = text.Substring(start, j - start);
                if (global && name.Equals("IDENTITY", StringComparison.OrdinalIgnoreCase))
                {
                    args.Add(Identity);
                    sql.Append('$').Append(args.Count);
                }
                else if (!global && parameters != null && parameters.TryGetValue(name, out var value))
                {
                    if (!numbers.TryGetValue(name, out int number))
                    {
                        args.Add(value);
                        numbers[name] = number = args.Count;
                    }
                    sql.Append('$').Append(number);
                }
                else
                    sql.Append(text, i, j - i);
            }
            else if (c == ';')
            {
                // Unlike SQL Server, which runs the batch as one, each ';' outside quotes,
                // comments and brackets starts a separate statement with its own $n numbering.
                Finish();
                j = i + 1;
            }
            else
            {
                sql.Append(c);
                j = i + 1;
            }
            i = j;
        }
        Finish();
        return statements;
    }
}
