/*
 * Defines the data passed around when ordering prints: a product with an ID, a name and a price, a
 * billing or shipping address, card details, and an OrderItem. An OrderItem pairs one
 * ViewCollectionItem with a map from product ID to quantity. GetXML turns that map into XML
 * fragments. AddressInfo fields start as empty strings, not null, so a new address can be read
 * field by field without null checks.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PicMeFramework { 
  public class PrintProduct {
    public string ProductID;
    public string Name;
    public decimal Price;
  }

  [Serializable]
  public class AddressInfo {
    public string FirstName="";
    public string LastName="";
    public string Address1="";
    public string Address2="";
    public string City="";
    public string State="";
    public string Zip="";
    public string CountryCode="";
    public string Email="";
  }

  [Serializable]
  public class CreditCard {
    public string CCN;
    public string SC;
    public int ExpMonth;
    public int ExpYear;
  }

  public class OrderItem {
    ViewCollectionItem _item;
    SortedList<string,int> _productQuantities = new SortedList<string,int>();

    public OrderItem() {
    }

    /// <summary>
    /// The copy shares the same ViewCollectionItem reference but gets its own quantity list, so
    /// changing quantities on the copy leaves the original unchanged.
    /// </summary>
    public OrderItem(OrderItem original) {
      _item = original._item;
      _productQuantities = new SortedList<string,int>(original._productQuantities);
    }

    public ViewCollectionItem Item {
      get {
        return _item;
      }
      set {
        _item = value;
      }
    }
    public SortedList<string,int> ProductQuantities {
      get { return _productQuantities; }
      set { _productQuantities = value; }
    }
    
    /// <summary>
    /// Emits one self-closing OrderItem element per product whose quantity is above zero, in the
    /// list's key order, with additionalAttributes inserted verbatim. A null value for it is
    /// treated as empty. For example, quantities {A:2, B:0} with "X='1'" give "&lt;OrderItem
    /// ProductID='A' Quantity='2' X='1' /&gt;". An empty list, or one with all quantities zero,
    /// gives "".
    /// </summary>
    public string GetXML(string additionalAttributes) {
      if (additionalAttributes == null)
        additionalAttributes = "";
      string retBuffer = "";
      foreach (string s in _productQuantities.Keys) {
        if (_productQuantities[s] > 0)
          retBuffer += "<OrderItem ProductID='" + s + "' Quantity='" +
                       _productQuantities[s] + "' " + additionalAttributes + " />";
      }
      return retBuffer;
    }

  }
}
