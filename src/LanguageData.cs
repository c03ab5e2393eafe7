/*
 * Defines one row of localized strings for a key, with one serialized private field per supported
 * language, each exposed through a read-write property, and LanguageData as a GSheetData list of
 * these rows. LanguageManager searches that list by key and reads the property for the requested
 * language.
 */
using System;
using UnityEngine;

[Serializable]
public class LanguageDataEntry : GSheetDataEntry
{
    [SerializeField]
    private string _key;
    [SerializeField]
    private string _en;
    [SerializeField]
    private string _ko;
    [SerializeField]
    private string _zhchs;
    [SerializeField]
    private string _zhcht;
    [SerializeField]
    private string _es;
    [SerializeField]
    private string _pt;
    [SerializeField]
    private string _ru;
    [SerializeField]
    private string _de;
    [SerializeField]
    private string _arxa;
    [SerializeField]
    private string _fr;
    [SerializeField]
    private string _ja;


    public string key { get { return _key; } set { _key = value; } }
    public string en { get { return _en; } set { _en = value; } }
    public string ko { get { return _ko; } set { _ko = value; } }
    public string zhchs { get { return _zhchs; } set { _zhchs = value; } }	
    public string zhcht { get { return _zhcht; } set { _zhcht = value; } }
    public string es { get { return _es; } set { _es = value; } }
    public string pt { get { return _pt; } set { _pt = value; } }
    public string ru { get { return _ru; } set { _ru = value; } }
    public string de { get { return _de; } set { _de = value; } }
    /// <summary>
    /// The property is named arXA but backs the _arxa field; LanguageManager reshapes this text
    /// with EasyArabicCore.CorrectString, line by line, before returning it.
    /// </summary>
    public string arXA { get { return _arxa; } set { _arxa = value; } }	
    public string fr { get { return _fr; } set { _fr = value; } }
    public string ja { get { return _ja; } set { _ja = value; } }

}

public class LanguageData : GSheetData<LanguageDataEntry> {

}
