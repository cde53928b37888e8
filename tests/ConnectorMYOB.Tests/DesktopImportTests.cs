/*
 * Runs the desktop connector end to end against a local replacement API server that serves a JSON
 * company-file sample, and checks the model it extracts. Each test starts its own server through
 * Host, imports with default or extra settings, and asserts on contacts, companies, the single
 * project and its tasks. Attributes are found by source field through the connector's own
 * mappings, so the assertions keep working if attribute IDs change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Contracts.Data;
using Contracts.Data.ImportModel;
using Newtonsoft.Json.Linq;
using Xunit;
using static ConnectorMYOB.Tests.Host;

namespace ConnectorMYOB.Tests
{
  public class DesktopImportTests
  {
    [Fact]
    public void ImportsCardsAsContactsAndCompaniesAndJobsAsTasks()
    {
      // The using declaration disposes the server when the test ends, and each test starts a fresh
      // one on its own port.
      using var server = StartServer();
      var model = ImportDesktop(server);

      // Individual cards become contacts, in this order, while company cards appear only under
      // Companies.
      Assert.Equal(new[] { "Jane Citizen", "Tom Stale", "Sam Worker", "Pat Personal" }, model.Contacts.Select(c => c.FirstName + " " + c.LastName));
      var jane = model.Contacts[0];
      Assert.Equal("jane@example.com", jane.Email);
      // The card's UID is kept as an attribute and also serves as the contact's identity, checked
      // on the next line.
      Assert.Equal("0c6a1f3e-1111-4a1b-8c1d-000000000001", Attr(jane, "Contact MYOB Card ID"));
      Assert.Equal(IdentifiedByAttribute("Contact MYOB Card ID"), jane.IdentifiedBy);

      Assert.Equal(new[] { "Harbour Supplies Pty Ltd", "Bolt and Nut Co" }, model.Companies.Select(c => c.Name));
      var harbour = model.Companies[0];
      Assert.Equal(IdentifiedByAttribute("Company MYOB Card ID"), harbour.IdentifiedBy);
      // Values and field names are paired by position. "Card ID" is the one field whose source
      // name differs from its label, hence the conditional. The trailing space in the contact name
      // is part of the expected value.
      Assert.Equal(new object[] { "0c6a1f3e-1111-4a1b-8c1d-000000000002", "07 3000 0002", "07 3000 0003", "0400 000 004", "07 3000 0005",
          "sales@harbour.example", "http://harbour.example", "CUS002", "Customer", "12 345 678 901", "Mary Anne Brown " },
        new[] { "Card ID", "Phone", "Phone 2", "Phone 3", "Fax", "Email", "Hyperlink", "MYOB Display ID", "MYOB Card Type", "ABN", "Contact Name" }
          .Select(f => Attr(harbour, "Company " + (f == "Card ID" ? "MYOB Card ID" : f))));
      Assert.Equal("20 Wharf St", ((Address)Attr(harbour, "Company Address")).Address1);
      Assert.Equal("98 765 432 109", Attr(model.Companies[1], "Company ABN"));
      // Without the company-contact option the contact name stays only an attribute, and no staff
      // contact is made.
      Assert.Empty(harbour.StaffContacts);

      // The company file itself becomes the single project, named from the file and identified by
      // its file ID.
      var project = Assert.Single(model.Projects);
      Assert.Equal("Clearwater Trading MYOB Data", project.Name);
      Assert.Equal("5f1c8a52-3f0e-4b7a-9d2e-6a1b2c3d4e51", Attr(project, "Project MYOB Company File ID"));
      Assert.Equal(IdentifiedByAttribute("Project MYOB Company File ID"), project.IdentifiedBy);
      Assert.Equal(new[] { "Fit-out", "Old Job" }, project.Tasks.Select(t => t.Name));
      var task = project.Tasks[0];
      // Job status maps to task state, the creator is referenced by entity ID, progress comes
      // through as 25, and the job number is kept as an attribute.
      Assert.Equal(("Not Started", "EntityID:1", 25, "J100"), (task.State.Name, task.CreatedBy.IdentifiedBy, task.Progress, Attr(task, "Task MYOB Job Number")));
      Assert.Equal(IdentifiedByAttribute("Task MYOB Job ID"), task.IdentifiedBy);
      // A job with no description yields an empty string, not null.
      Assert.Equal("", project.Tasks[1].Description);
    }

    [Fact]
    public void OptionsAddCompanyContactsAndLeaveOutInactiveOrUnmarkedCards()
    {
      using var server = StartServer();

      // With company contacts on, the contact name is split so that "Mary Anne Brown " gives "Mary
      // Anne" and "Brown", and a single word such as "Lee" gives an empty first name. These staff
      // contacts are also added to Contacts, raising the count from four to six.
      var with_contacts = ImportDesktop(server, "Import Company Contact=1");
      var harbour = with_contacts.Companies[0];
      var mary = Assert.Single(harbour.StaffContacts);
      Assert.Equal(("Mary Anne", "Brown"), (mary.FirstName, mary.LastName));
      Assert.Equal(("", "Lee"), (with_contacts.Companies[1].StaffContacts[0].FirstName, with_contacts.Companies[1].StaffContacts[0].LastName));
      Assert.Equal(6, with_contacts.Contacts.Count);
      Assert.Contains(mary, with_contacts.Contacts);

      // Active-only leaves out both Tom Stale and Old Job.
      var active = ImportDesktop(server, "Only Import Active Entities=1");
      Assert.DoesNotContain(active.Contacts, c => c.LastName == "Stale");
      Assert.Equal(new[] { "Fit-out" }, active.Projects[0].Tasks.Select(t => t.Name));

      // Only cards marked with one of the listed identifiers are kept. Both tasks still come
      // through, so this filter reaches cards but not jobs.
      var marked = ImportDesktop(server, "Identifiers To Import=A, D", "Import Company Contact=1");
      Assert.Equal(new[] { "Jane", "Mary Anne", "Sam" }, marked.Contacts.Select(c => c.FirstName));
      Assert.Equal(new[] { "Harbour Supplies Pty Ltd" }, marked.Companies.Select(c => c.Name));
      Assert.Equal(2, marked.Projects[0].Tasks.Count);
    }

    [Fact]
    public void ReadsEveryPageOfMoreThan400Cards()
    {
      // Replaces the first company file's customer cards with 801 generated individuals and writes
      // the result to a temp file that the server reads instead of the sample.
      var data = JArray.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "company-files.json")));
      data[0]["Contact/Customer"] = new JArray(Enumerable.Range(1, 801).Select(i => new JObject
      {
        ["UID"] = Guid.NewGuid(), ["IsIndividual"] = true, ["IsActive"] = true, ["FirstName"] = "Card", ["LastName"] = i.ToString()
      }));
      var file = Path.GetTempFileName();
      File.WriteAllText(file, data.ToString());
      using var server = StartServer(file);

      var names = ImportDesktop(server).Contacts.Select(c => c.LastName).ToList();

      // Last names are the indices, so this checks both that no page is lost and that order holds
      // across pages. 801 is twice 400 plus one, so the last page holds a single card.
      Assert.Equal(Enumerable.Range(1, 801).Select(i => i.ToString()), names.Take(801));
      // The two extra contacts come from cards outside the replaced list.
      Assert.Equal(803, names.Count);
    }

    [Fact]
    public void MissingOrOldCompanyFileAndWrongPasswordEndTheRun()
    {
      using var server = StartServer();

      // A name with no matching file and "Legacy Ledger" both end the run with the same "unable to
      // find" error rather than a partial import.
      foreach (var name in new[] { "No Such Books", "Legacy Ledger" })
      {
        var error = Assert.Throws<InvalidOperationException>(() => ImportDesktop(server, "Company File=" + name));
        Assert.Contains("unable to find the company file named " + name, error.Message);
      }
      // A wrong password surfaces as the HTTP error carrying status 401, not as
      // InvalidOperationException.
      var refused = Assert.Throws<HttpRequestException>(() => ImportDesktop(server, "Account Password=wrong"));
      Assert.Contains("401", refused.Message);
    }

    [Fact]
    public void TestModeMarksOnlyTheNamedEntities()
    {
      using var server = StartServer();
      // Test mode takes its targets from these manual settings, and a null value gives no target
      // of that kind.
      ModelRoot Run(string email, string company, string job) => ImportDesktop(server, ConnectorRunType.TestMode, new List<ConnectorManualModeSetting>
      {
        new ConnectorManualModeSetting { Name = "Individual Email", Value = email },
        new ConnectorManualModeSetting { Name = "Company Name", Value = company },
        new ConnectorManualModeSetting { Name = "Job Name", Value = job }
      });

      // Naming a company and a job marks them and the project holding the job, but no contacts,
      // and model.Attributes stays empty.
      var by_name = Run(null, "Harbour Supplies Pty Ltd", "Fit-out");
      Assert.Equal(new[] { "Harbour Supplies Pty Ltd" }, by_name.Companies.Where(c => c.FilterIncluded).Select(c => c.Name));
      Assert.DoesNotContain(by_name.Contacts, c => c.FilterIncluded);
      Assert.True(by_name.Projects[0].FilterIncluded);
      Assert.Equal(new[] { "Fit-out" }, by_name.Projects[0].Tasks.Where(t => t.FilterIncluded).Select(t => t.Name));
      Assert.Empty(by_name.Attributes);

      // An email alone marks only the matching contact, and the project is not marked when no job
      // is named.
      var by_email = Run("jane@example.com", null, null);
      Assert.Equal(new[] { "Citizen" }, by_email.Contacts.Where(c => c.FilterIncluded).Select(c => c.LastName));
      Assert.DoesNotContain(by_email.Companies, c => c.FilterIncluded);
      Assert.False(by_email.Projects[0].FilterIncluded);

      // Targets that match nothing mark nothing, with no fallback to marking everything.
      var nothing = Run("nobody@example.com", "Nobody", "No Job");
      Assert.DoesNotContain(nothing.Contacts.Concat<Entity>(nothing.Companies).Concat(nothing.Projects[0].Tasks), e => e.FilterIncluded);

      // A normal run marks no company as included.
      Assert.DoesNotContain(ImportDesktop(server).Companies, c => c.FilterIncluded);
    }
  }
}
