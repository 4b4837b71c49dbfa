/*
 * Wraps a serialized List<T> in a class whose empty non-generic base is shared by every element
 * type; new instances start with an empty list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public abstract class BeautifulListBase
{

}

[Serializable]
public class BeautifulList<T> : BeautifulListBase
{
    [SerializeField]
    private List<T> _values;

    public BeautifulList()
    {
        _values = new List<T>();
    }

    public List<T> values => _values;
}
