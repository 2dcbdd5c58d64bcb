/*
 * Splits text into rows on CRLF and rows into fields on commas, returning one static list that
 * each Parse call clears and refills, so an earlier result changes when Parse runs again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CSVParser
{
	public CSVParser ()
	{
	}

    public static List<List<string>> Parse(TextAsset iTA)
    {
        m_ParsedResult.Clear();
        DoParse(iTA.text);

        return m_ParsedResult;
    }

    public static List<List<string>> Parse(string iText)
    {
        m_ParsedResult.Clear();
        DoParse(iText);

        return m_ParsedResult;
    }

    private static void DoParse(string iText)
    {
        int _StartIdx = 0;

        while (true)
        {
            // Only "\r\n" ends a row: "a,b\r\nc\r\n" gives [[a,b],[c]] with no empty last row, and
            // a lone "\n" stays inside a field.
            int _EndIdx = iText.IndexOf("\r\n", _StartIdx);
            if (_EndIdx == -1)
            {
                if (_StartIdx < iText.Length)
                    CollectData(iText, _StartIdx, iText.Length);

                break;
            }
            else
            {
                CollectData(iText, _StartIdx, _EndIdx);
                _StartIdx = _EndIdx + 2;
            }
        }
    }

    protected static void CollectData(string iInput, int iStartIdx, int iEndIdx)
    {
        string _Line = iInput.Substring(iStartIdx, iEndIdx - iStartIdx);
        // No quoting is handled, so a comma inside quotes still splits the field.
        string[] _StrList = _Line.Split(',');

        List<string> _Row = new List<string>();
        for (int i = 0; i < _StrList.Length; i++)
        {
            _Row.Add(_StrList[i]);
        }

        m_ParsedResult.Add(_Row);
    }

    protected static List<List<string>> m_ParsedResult = new List<List<string>>();
}
