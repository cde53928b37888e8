/*
 * Reads customer, employee, supplier and personal cards plus jobs from a MYOB AccountRight company
 * file and turns them into contacts, companies and tasks in the shared `_import_model`.
 * `ExtractMYOBData` first reads the connector configuration into private flags that
 * `CreateContact` and `CreateCompany` then consult for every card. Each card type is fetched page
 * by page, with `PAGE_SIZE` records per request. Jobs become tasks, and all tasks are grouped
 * under one project per company file. A derived class must assign `_api_configuration` and
 * `_company_file_service` before calling `ExtractMYOBData`, because the method uses both without
 * assigning them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Contracts.Data.ImportModel;
using MYOB.AccountRight.SDK;
using MYOB.AccountRight.SDK.Services.GeneralLedger;

namespace ConnectorMYOB
{
  public abstract class MYOBConnectorEngine : SynergyServerScripting.Connectors.BaseConnectorEngine
  {
    /// <summary>
    /// Number of records requested per API call; it is also the step by which the `$skip` offset
    /// grows from one page to the next.
    /// </summary>
    protected const int PAGE_SIZE = 400;

    /// <summary>
    /// Accumulates every entity built during extraction; the helper methods append to its
    /// collections directly.
    /// </summary>
    protected ModelRoot _import_model;
    protected ApiConfiguration _api_configuration;
    protected MYOB.AccountRight.SDK.Services.CompanyFileService _company_file_service;
    private bool _only_active;
    /// <summary>
    /// Stays null when no identifiers are configured, and null turns the identifier filter off
    /// entirely.
    /// </summary>
    private List<string> _identifiers;
    private bool _import_company_contacts;

    protected MYOBConnectorEngine(Contracts.Data.ConnectorInfo connector_instance, Contracts.Data.ILogger logger,
      Contracts.Data.ConnectorRunType connector_run_type,
      List<Contracts.Data.ConnectorManualModeSetting> manual_mode_settings = null,
      List<Contracts.Data.ConnectorMappingExclusion> mapping_exclusions = null)
      : base(connector_instance, logger, connector_run_type, manual_mode_settings, mapping_exclusions)
    {
      // Assigning `ServicePointManager.SecurityProtocol` affects every later
      // `HttpWebRequest`-based connection in the process, not just this connector.
      System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
      _import_model = new ModelRoot();
    }

    protected void ExtractMYOBData(IOAuthKeyService key_store = null)
    {
			// `First` throws if no setting has this name, so by the time the null checks run, the
			// setting is known to exist; only the exact value "1" turns the filter on.
			var only_active_config = _connector_instance.configuration.First(c => c.name == "Only Import Active Entities");
			if(only_active_config != null && only_active_config.value != null && only_active_config.value == "1")
			{
				_only_active = true;
			}

			var ids = _connector_instance.configuration.First(c => c.name == "Identifiers To Import").value;
			if(!String.IsNullOrWhiteSpace(ids))
			{
				// All spaces are removed before splitting, so "A1, B2" yields ["A1","B2"]. An
				// entry between two adjacent commas is kept as an empty string.
				ids = ids.Replace(" ", "");
				_identifiers = ids.Split(',').ToList();
			}

			var import_companies_config = _connector_instance.configuration.First(c => c.name == "Import Company Contact");
	    if (import_companies_config != null && import_companies_config.value != null && import_companies_config.value == "1")
	    {
        _import_company_contacts = true;
	    }

      // Find the specified company data file
      var company_file = _company_file_service.GetRange().FirstOrDefault(x => new Version(x.ProductVersion) >= new Version("2013.3") && x.Name == _connector_instance.configuration.First(c => c.name == "Company File").value);
      if (company_file == null)
        throw new InvalidOperationException($"Connector terminated: {_connector_instance.friendly_name} was unable to find the company file named {_connector_instance.configuration.First(c => c.name == "Company File").value}");

      // The same credentials are sent with every page request that follows.
      var credentials = new CompanyFileCredentials(
        _connector_instance.configuration.First(c => c.name == "Account Username").value,
        _connector_instance.configuration.First(c => c.name == "Account Password").value
      );

      // Grab contacts
      string page_query = "$top={0}&$skip={1}";

      var customer_service = new MYOB.AccountRight.SDK.Services.Contact.CustomerService(_api_configuration, null,
        key_store);

      int page = 1;
      // Page 1 gives "$top=400&$skip=0" and page 3 gives "$top=400&$skip=800". Paging stops at the
      // first page that comes back empty.
      string page_url = String.Format(page_query, PAGE_SIZE, PAGE_SIZE * (page - 1));
      var customer_page = customer_service.GetRange(company_file, page_url, credentials);

      while (customer_page.Items.Length != 0)
      {
        foreach (var customer in customer_page.Items)
        {
					// Individual cards become stand-alone contacts. Other cards become a company,
					// and, when "Import Company Contact" is on, also a contact listed under that
					// company's staff.
					if(customer.IsIndividual)
					{
						CreateContact(customer);
	          continue;
					}

          // Customers take the ABN from SellingDetails, while suppliers use BuyingDetails.
          // `CreateCompany` returns null when the card is filtered out, and `CreateContact` then
          // applies the same filters itself.
          var company = CreateCompany(customer, customer.SellingDetails.ABN);

	        if (_import_company_contacts) CreateContact(customer, company);
        }

        page++;
        page_url = String.Format(page_query, PAGE_SIZE, PAGE_SIZE * (page - 1));
        customer_page = customer_service.GetRange(company_file, page_url, credentials);
      }

      // Grab employees
      var employee_service = new MYOB.AccountRight.SDK.Services.Contact.EmployeeService(_api_configuration, null, key_store);

      page = 1;
      page_url = String.Format(page_query, PAGE_SIZE, PAGE_SIZE * (page - 1));
      var employee_page = employee_service.GetRange(company_file, page_url, credentials);

      while (employee_page.Items.Length != 0)
      {
        // Requests the page in `page_url` again, the same URL that produced the page tested by the
        // loop condition.
        employee_page = employee_service.GetRange(company_file, page_url, credentials);

        foreach (var employee in employee_page.Items)
        {
					if(employee.IsIndividual)
					{
						CreateContact(employee);
	          continue;
					}

          // No ABN is passed for employees, so the "Company ABN" attribute is created from null.
          var company = CreateCompany(employee, null);

	        if (_import_company_contacts) CreateContact(employee, company);
        }

        page++;
        page_url = String.Format(page_query, PAGE_SIZE, PAGE_SIZE * (page - 1));
        employee_page = employee_service.GetRange(company_file, page_url, credentials);
      }


      // Grab suppliers
      var supplier_service = new MYOB.AccountRight.SDK.Services.Contact.SupplierService(_api_configuration, null, key_store);

      page = 1;
      page_url = String.Format(page_query, PAGE_SIZE, PAGE_SIZE * (page - 1));
      var supplier_page = supplier_service.GetRange(company_file, page_url, credentials);

      while (supplier_page.Items.Length != 0)
      {
        foreach (var supplier in supplier_page.Items)
        {
					if(supplier.IsIndividual)
					{
						CreateContact(supplier);
	          continue;
					}

          var company = CreateCompany(supplier, supplier.BuyingDetails.ABN);

	        if (_import_company_contacts) CreateContact(supplier, company);
        }

        page++;
        page_url = String.Format(page_query, PAGE_SIZE, PAGE_SIZE * (page - 1));
        supplier_page = supplier_service.GetRange(company_file, page_url, credentials);
      }

      // Grab personals
      var personal_service = new MYOB.AccountRight.SDK.Services.Contact.PersonalService(_api_configuration, null, key_store);

      page = 1;
      page_url = String.Format(page_query, PAGE_SIZE, PAGE_SIZE * (page - 1));
      var personal_page = personal_service.GetRange(company_file, page_url, credentials);

      // Personal cards always become contacts and are never turned into companies.
      while (personal_page.Items.Length != 0)
      {
        foreach (var personal in personal_page.Items)
				{
					CreateContact(personal);
				}

        page++;
        page_url = String.Format(page_query, PAGE_SIZE, PAGE_SIZE * (page - 1));
        personal_page = personal_service.GetRange(company_file, page_url, credentials);
      }

      //We hook tasks onto a dummy admin.
      var task_user = new Contact { ImportMode = ImportMode.OnlySetReferences };
      // OnlySetReferences together with the run-as user ID makes this an existing contact to point
      // at, rather than a record to insert.
      task_user.IdentifyByEntityID(_connector_instance.run_as_user_id);

      var task_list = new List<Task>();
      // Grab jobs
      var job_service = new JobService(_api_configuration, null, key_store);

      page = 1;
      page_url = String.Format(page_query, PAGE_SIZE, PAGE_SIZE * (page - 1));
      var job_page = job_service.GetRange(company_file, page_url, credentials);

      while (job_page.Items.Length != 0)
      {
        // Tasks from every page are collected into one list so they can all be attached to the
        // single project below.
        task_list.AddRange(CreateTasks(job_page.Items, task_user));
        page++;
        page_url = String.Format(page_query, PAGE_SIZE, PAGE_SIZE * (page - 1));
        job_page = job_service.GetRange(company_file, page_url, credentials);
      }

      // Insert all tasks into a dummy project.

      var dummy_project = new Project
      {
        ImportMode = ImportMode.InsertOrUpdate,
        Name = $"{company_file.Name} MYOB Data",
        Tasks = task_list,
        Attributes = AttributeList.Create(
          base.CreateAttrib("Project MYOB Company File ID", company_file.Id.ToString())
        )
      };
      // The project is matched by the company file ID attribute rather than by name, so later runs
      // on the same file update the same project.
      dummy_project.IdentifyByAttribute(ResolveMappedAttrib(dummy_project, "Project MYOB Company File ID"));
      _import_model.Projects.Add(dummy_project);
    }

		protected override void ApplyTestModeFiltering(ModelRoot data)
		{
			// Each filter marks only the entities whose field equals the configured test-mode
			// value.
			var contact_email_filter = GetTestModeSetting("Individual Email");
			var company_name_filter = GetTestModeSetting("Company Name");
			var task_name_filter = GetTestModeSetting("Job Name");

			MarkFilterEntityIncluded(data.Contacts, c => c.Email == contact_email_filter);
			MarkFilterEntityIncluded(data.Companies, c => c.Name == company_name_filter);

			// Task filtering only runs when a job name is set. It then includes the first project
			// and, within it, only the tasks with that name.
			if(!String.IsNullOrWhiteSpace(task_name_filter))
			{
				var project = data.Projects.First();
				if(project != null)
				{
					MarkFilterEntityIncluded(data.Projects, p => p == project);
					MarkFilterEntityIncluded(project.Tasks, t => t.Name == task_name_filter);
				}
			}

			// Remove all other attributes from the include/exclude lists
			data.Attributes = new List<AttributeEntity>();
		}

		private Contact GetContact(object value)
		{
      var mapping = _connector_instance.mappings.FirstOrDefault(m => m.source_field == "Contact MYOB Card ID");
			if(mapping == null || mapping.attributeid == null) return null;

      return _import_model.Contacts.FirstOrDefault(c => c.Attributes.Any(a => a.AttributeID == mapping.attributeid));
		}

    /// <summary>
    /// Converts one page of jobs into tasks, which all share the same creator contact. Every task
    /// is given the "Not Started" state of the "Generic" task type.
    /// </summary>
    private List<Task> CreateTasks(MYOB.AccountRight.SDK.Contracts.Version2.GeneralLedger.Job[] myob_jobs, Contact task_user)
    {
      // Keyed by job UID, so if a UID appears twice in the same page, `Dictionary.Add` throws an
      // ArgumentException.
      var task_list = new Dictionary<Guid, Task>();

      foreach (var myob_job in myob_jobs)
      {
				// A null IsActive counts as active, so such a job is kept even when the
				// active-only filter is on.
				if(_only_active && myob_job.IsActive != null && myob_job.IsActive == false) continue;

        // Create state
        var task_state = new TaskState
        {
          Name = "Not Started",
          TaskTypeName = "Generic",
          ImportMode = ImportMode.OnlySetReferences
        };
        // The state is matched on the pair of Name and TaskTypeName, and OnlySetReferences means
        // it is looked up but never created.
        task_state.IdentifyByProperty("Name|TaskTypeName");

        // Create task
        var task = new Task
        {
          ImportMode = ImportMode.InsertOrUpdate,
          Name = myob_job.Name,
          Description = myob_job.Description,
          TaskTypeName = "Generic",
          Progress = (int?)myob_job.PercentComplete,
          CreatedBy = task_user,
          State = task_state,
          StartDate = myob_job.StartDate,
          DueDate = myob_job.FinishDate,
          Attributes = AttributeList.Create(
            base.CreateAttrib("Task MYOB Job ID", myob_job.UID.ToString()),
            base.CreateAttrib("Task MYOB Job Number", myob_job.Number)
          )
        };
        // The job UID is the key that matches a task against earlier imports; the job number is
        // stored only as data.
        task.IdentifyByAttribute(ResolveMappedAttrib(task, "Task MYOB Job ID"));

        // A null description is replaced with an empty string before the task is stored.
        if (task.Description == null) task.Description = "";

        task_list.Add(myob_job.UID, task);
      }

      return task_list.Values.ToList();
    }

    /// <summary>
    /// Builds a contact from the first address on the card. When `company` is given, the contact is
    /// also added to that company's StaffContacts.
    /// </summary>
    private void CreateContact(MYOB.AccountRight.SDK.Contracts.Version2.Contact.Contact myob_contact, Company company = null)
    {
      // filter out inactive
			if(_only_active && myob_contact.IsActive == false) return;

			if(_identifiers != null)
			{
				// filter for identifiers
				if(myob_contact.Identifiers == null || !myob_contact.Identifiers.Any(i => _identifiers.Any(j => j == i.Value)))
					return;
			}

      string ph1 = "", ph2 = "", ph3 = "";
      Address add = null;
      string web = "";
      string email = "";
      string contact_name = "";

      // Grab address information
      if (myob_contact.Addresses != null)
      {
        // Only the first address is used, and any further addresses are ignored.
        var address = myob_contact.Addresses.FirstOrDefault();
        if (address != null)
        {
          ph1 = address.Phone1;
          ph2 = address.Phone2;
          ph3 = address.Phone3;

          add = CreateContactAddress(address);
          web = address.Website;
          if (address.Email != null) email = address.Email;

          if (!String.IsNullOrWhiteSpace(address.ContactName))
          {
            // The contact name is trimmed so the last-space split below does not fall on a
            // trailing space.
            contact_name = address.ContactName.Trim();
          }
        }
      }

      string first_name = myob_contact.FirstName;
      string last_name = myob_contact.LastName;
      // If the first and last names are empty attempt to split the contact name by spaces
      if (String.IsNullOrWhiteSpace(first_name) && String.IsNullOrWhiteSpace(last_name))
      {
        // If contact name is empty FML
        if (String.IsNullOrWhiteSpace(contact_name)) return;
        // Attempt to split it based off the last space
        var last_space_pos = contact_name.LastIndexOf(" ", StringComparison.CurrentCultureIgnoreCase);
        // If there are no spaces then stick the whole name into the last name. Otherwise split
        if (last_space_pos == -1)
        {
          first_name = "";
          last_name = contact_name;
        }
        else
        {
          // "Mary Ann Smith" has its last space at index 8, giving first name "Mary Ann" and last
          // name "Smith". "Cher" has no space, giving first name "" and last name "Cher".
          first_name = contact_name.Substring(0, last_space_pos);
          last_name = contact_name.Substring(last_space_pos + 1);
        }
      }

      var art_contact = new Contact
      {
        FirstName = first_name,
        LastName = last_name,
        Email = email,
        Attributes = AttributeList.Create(
          base.CreateAttrib("Contact MYOB Card ID", myob_contact.UID.ToString()),
          base.CreateAttrib("Contact Phone", ph1),
          base.CreateAttrib("Contact Phone 2", ph2),
          base.CreateAttrib("Contact Phone 3", ph3),
          base.CreateAttrib("Contact Address", add),
          base.CreateAttrib("Contact Hyperlink", web),
          base.CreateAttrib("Contact MYOB Display ID", myob_contact.DisplayID),
          base.CreateAttrib("Contact MYOB Card Type", myob_contact.Type)
        )
      };

      // Contacts are matched by MYOB card UID, so re-running the import updates the same contacts
      // rather than duplicating them.
      art_contact.IdentifyByAttribute(ResolveMappedAttrib(art_contact, "Contact MYOB Card ID"));

      if (company != null) company.StaffContacts.Add(art_contact);
      _import_model.Contacts.Add(art_contact);
    }

    /// <summary>
    /// Uses the same active and identifier filters as `CreateContact` and returns null when the
    /// card is skipped. Otherwise it adds the company to the model and returns it so contacts can
    /// be attached.
    /// </summary>
    private Company CreateCompany(MYOB.AccountRight.SDK.Contracts.Version2.Contact.Contact myob_contact, string abn)
    {
      // filter out inactive
      if (_only_active && myob_contact.IsActive == false) return null;

			if(_identifiers != null)
			{
				// filter for identifiers
				if(myob_contact.Identifiers == null || !myob_contact.Identifiers.Any(i => _identifiers.Any(j => j == i.Value)))
					return null;
			}

      string ph1 = "", ph2 = "", ph3 = "";
      Address add = null;
      string web = "";
      string email = "";
      string fax = "";
			string contact_name = "";

      // Grab address information
      if (myob_contact.Addresses != null)
      {
        var address = myob_contact.Addresses.FirstOrDefault();
        if (address != null)
        {
          ph1 = address.Phone1;
          ph2 = address.Phone2;
          ph3 = address.Phone3;

          add = CreateContactAddress(address);
          web = address.Website;
          email = address.Email;
          fax = address.Fax;
					// Unlike `CreateContact`, these address fields are copied as they are, so a
					// null email, fax or contact name stays null here.
					contact_name = address.ContactName;
        }
      }

      var art_company = new Company
      {
        ImportMode = ImportMode.InsertOrUpdate,
        Name = myob_contact.CompanyName,
        Attributes = AttributeList.Create(
          base.CreateAttrib("Company MYOB Card ID", myob_contact.UID.ToString()),
          base.CreateAttrib("Company Phone", ph1),
          base.CreateAttrib("Company Phone 2", ph2),
          base.CreateAttrib("Company Phone 3", ph3),
          base.CreateAttrib("Company Fax", fax),
          base.CreateAttrib("Company Address", add),
          base.CreateAttrib("Company Email", email),
          base.CreateAttrib("Company Hyperlink", web),
          base.CreateAttrib("Company MYOB Display ID", myob_contact.DisplayID),
          base.CreateAttrib("Company MYOB Card Type", myob_contact.Type),
          base.CreateAttrib("Company ABN", abn),
					base.CreateAttrib("Company Contact Name", contact_name)
        )
      };

      art_company.IdentifyByAttribute(ResolveMappedAttrib(art_company, "Company MYOB Card ID"));

      _import_model.Companies.Add(art_company);
      return art_company;
    }

    /// <summary>
    /// Copies the MYOB address fields onto the import address, with the MYOB street going to
    /// Address1 and the city to Suburb.
    /// </summary>
    private Address CreateContactAddress(MYOB.AccountRight.SDK.Contracts.Version2.Contact.Address address)
    {
      return new Address
      {
        Address1 = address.Street,
        Suburb = address.City,
        State = address.State,
        Country = address.Country,
        PostCode = address.PostCode
      };
    }

    public override SynergyServerScripting.Connectors.ConnectorLicenseDetail GetLicenseDetail()
    {
      // Reports a fixed license identifier and states that this connector requires a license to
      // run.
      return new SynergyServerScripting.Connectors.ConnectorLicenseDetail
      {
        ConnectorLicenseId = Guid.Parse("d92ba0c0-fff4-481c-b059-36df4af4e111"),
        RequiresLicense = true
      };
    }
  }
}
