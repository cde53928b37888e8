// Stand-in for the host server's import model (Contracts.Data.ImportModel): what a connector returns
// and how the host will match each entity to its own records.
using System;
using System.Collections.Generic;

namespace Contracts.Data.ImportModel
{
  public enum ImportMode { InsertOrUpdate, OnlySetReferences }

  public class AttributeEntity
  {
    public int? AttributeID { get; set; }
    public object Value { get; set; }
  }

  public class AttributeList : List<AttributeEntity>
  {
    /// <summary>The given attributes, leaving out the nulls of unmapped fields.</summary>
    public static AttributeList Create(params AttributeEntity[] attributes)
    {
      var list = new AttributeList();
      foreach (var attribute in attributes)
        if (attribute != null) list.Add(attribute);
      return list;
    }
  }

  public abstract class Entity
  {
    public ImportMode ImportMode { get; set; }
    public List<AttributeEntity> Attributes { get; set; } = new List<AttributeEntity>();
    public bool FilterIncluded { get; set; }
    /// <summary>How the host will match this entity: "EntityID:n", "Attribute:id" or "Property:names".</summary>
    public string IdentifiedBy { get; private set; }

    public void IdentifyByEntityID(int entity_id) => IdentifiedBy = $"EntityID:{entity_id}";
    public void IdentifyByAttribute(AttributeEntity attribute) => IdentifiedBy = $"Attribute:{attribute.AttributeID}";
    public void IdentifyByProperty(string properties) => IdentifiedBy = $"Property:{properties}";
  }

  public class Contact : Entity
  {
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Email { get; set; }
  }

  public class Company : Entity
  {
    public string Name { get; set; }
    public List<Contact> StaffContacts { get; set; } = new List<Contact>();
  }

  public class Project : Entity
  {
    public string Name { get; set; }
    public List<Task> Tasks { get; set; } = new List<Task>();
  }

  public class TaskState : Entity
  {
    public string Name { get; set; }
    public string TaskTypeName { get; set; }
  }

  public class Task : Entity
  {
    public string Name { get; set; }
    public string Description { get; set; }
    public string TaskTypeName { get; set; }
    public int? Progress { get; set; }
    public Contact CreatedBy { get; set; }
    public TaskState State { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? DueDate { get; set; }
  }

  public class Address
  {
    public string Address1 { get; set; }
    public string Suburb { get; set; }
    public string State { get; set; }
    public string Country { get; set; }
    public string PostCode { get; set; }
  }

  public class ModelRoot
  {
    public List<Contact> Contacts { get; set; } = new List<Contact>();
    public List<Company> Companies { get; set; } = new List<Company>();
    public List<Project> Projects { get; set; } = new List<Project>();
    public List<AttributeEntity> Attributes { get; set; } = new List<AttributeEntity>();
  }
}
