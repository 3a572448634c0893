/*
 * Exercises the model library through xunit facts, most of which wrap a Person from Person.Create
 * in a model built by a ModelFactory and a chosen template builder. Each fact then reads and
 * writes the model by name, by typed lambda, through TypeDescriptor or through reflection, and
 * checks that writes reach the wrapped objects and raise the expected notifications. Person
 * gathers one member of each kind the facts need: a field, a getter-only property, nested objects,
 * several collection shapes and an interface-typed member. Facts share no state; each builds its
 * own builder, factory and objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Polymod;
using Polymod.RulesEngine;
using Polymod.TemplateBuilders;
using Xunit;

public interface IPlace { }

public class Address : IPlace { public string City { get; set; } public string Zip { get; set; } }

public class Item { public string Name { get; set; } }

public class Person
{
    public string Name { get; set; }
    public int Age { get; set; }
    /// <summary>
    /// Id has no setter, so Job1 expects Set("Id") to throw InvalidOperationException.
    /// </summary>
    public string Id { get { return "p1"; } }
    /// <summary>
    /// Nick is a public field, not a property; Job1 checks that Set also writes fields.
    /// </summary>
    public string Nick;
    public Address Address { get; set; }
    /// <summary>
    /// Items is a List&lt;Item&gt;, so Job4 expects it to support Add, Insert, indexed replace,
    /// Remove and Clear.
    /// </summary>
    public List<Item> Items { get; set; }
    /// <summary>
    /// Slots is a fixed-length array: Job4 expects indexed replace to work and Add or Clear to
    /// throw NotSupportedException.
    /// </summary>
    public Item[] Slots { get; set; }
    /// <summary>
    /// Bag is a HashSet: Job4 expects Add to work and Insert to throw NotSupportedException.
    /// </summary>
    public HashSet<Item> Bag { get; set; }
    /// <summary>
    /// Numbers holds ints, which are not wrapped; the facts expect the same list instance back.
    /// </summary>
    public List<int> Numbers { get; set; }
    public string[] Tags { get; set; }
    /// <summary>
    /// Tag is typed object but holds a boxed 5, which Job3 reads back unchanged.
    /// </summary>
    public object Tag { get; set; }
    /// <summary>
    /// Home is typed as the IPlace interface but holds an Address; Job3 still expects a nested
    /// model of that Address.
    /// </summary>
    public IPlace Home { get; set; }

    /// <summary>
    /// Builds a fresh object graph on every call, so facts that write through a model never touch
    /// another fact's data.
    /// </summary>
    public static Person Create()
    {
        return new Person
        {
            Name = "Ann", Age = 30, Address = new Address { City = "Oslo" },
            Items = new List<Item> { new Item { Name = "a" }, new Item { Name = "b" } },
            Slots = new[] { new Item { Name = "s" } }, Bag = new HashSet<Item> { new Item { Name = "h" } },
            Numbers = new List<int> { 1, 2 }, Tags = new[] { "t" }, Tag = 5, Home = new Address()
        };
    }
}

public class JobTests
{
    /// <summary>
    /// Returns a list that fills as PropertyChanged fires, so it must be called before the writes
    /// it should capture.
    /// </summary>
    private static List<string> Record(object model)
    {
        var names = new List<string>();
        ((INotifyPropertyChanged)model).PropertyChanged += (s, e) => names.Add(e.PropertyName);
        return names;
    }

    [Fact]
    public void Job1_GetAndSetMembersByName()
    {
        var person = Person.Create();
        var model = new ModelFactory(new ModelTemplateBuilder()).GetModel(person);

        Assert.Equal("Ann", model.Get("Name"));
        model.Set("Age", 31);
        model.Set("Nick", "an");
        Assert.Equal(31, person.Age);
        Assert.Equal("an", person.Nick);
        Assert.Same(person, model.GetValue());
        // An unknown name throws KeyNotFoundException for Get and Set alike.
        Assert.Throws<KeyNotFoundException>(() => model.Get("Missing"));
        Assert.Throws<KeyNotFoundException>(() => model.Set("Missing", 1));
        Assert.Throws<InvalidOperationException>(() => model.Set("Id", "p2"));
    }

    [Fact]
    public void Job2_TypedAccess()
    {
        var person = Person.Create();
        var model = new ModelFactory(new ModelTreeTemplateBuilder()).GetModel(person);

        Assert.Equal("Ann", model.Get(x => x.Name));
        model.Set(x => x.Age, 3);
        Assert.Equal(3, model.Get(x => x.Age));
        // A nested object comes back as a model whose GetValue is the same Address instance.
        Assert.Same(person.Address, model.Get(x => x.Address).GetValue());
        Assert.Same(person.Items[1], model.GetCollection(x => x.Items)[1].GetValue());
        // The element type is int, so GetCollection returns person.Numbers itself rather than a
        // wrapper.
        Assert.Same(person.Numbers, model.GetCollection(x => x.Numbers));
    }

    [Fact]
    public void Job3_TypedPropertiesThroughTypeDescriptorAndReflection()
    {
        var builder = new FormulaModelTemplateBuilder();
        builder.For<Person>().CreateFormula("Upper", x => x.Name.ToUpper());
        builder.For<Person>().CreateProperty<int>("Score");
        var person = Person.Create();
        var model = new ModelFactory(builder).GetModel(person);
        var properties = TypeDescriptor.GetProperties(model);

        properties["Name"].SetValue(model, "Bob");
        // Reflection on the model's own type finds Age, so the model type declares typed
        // properties.
        model.GetType().GetProperty("Age").SetValue(model, 5);
        Assert.Equal("Bob", person.Name);
        Assert.Equal(5, person.Age);
        // Score does not exist on Person, so the value is held by the model; Job7 shows it is held
        // per model.
        properties["Score"].SetValue(model, 2);
        Assert.Equal(2, model.Get("Score"));
        Assert.Equal("BOB", properties["Upper"].GetValue(model));
        // A formula has no setter, so its descriptor reports read-only.
        Assert.True(properties["Upper"].IsReadOnly);
        Assert.Same(person.Address, ((IModel)properties["Address"].GetValue(model)).GetValue());
        Assert.Equal(5, properties["Tag"].GetValue(model));
        Assert.Same(person.Home, ((IModel)properties["Home"].GetValue(model)).GetValue());
    }

    [Fact]
    public void Job4_CollectionsWriteThrough()
    {
        var person = Person.Create();
        var factory = new ModelFactory(new ModelTreeTemplateBuilder());
        var items = factory.GetModel(person).GetCollection(x => x.Items);
        var c = new Item { Name = "c" };

        items.Add(c);
        // GetModel is called with null as its first argument and cast to IModel<Item>, the element
        // type the collection accepts.
        items.Insert(0, (IModel<Item>)factory.GetModel(null, new Item { Name = "z" }));
        items[1] = (IModel<Item>)factory.GetModel(null, new Item { Name = "y" });
        Assert.True(items.Remove(c));
        Assert.False(items.Remove(c));
        // Trace: the list starts as a,b; Add gives a,b,c; Insert at 0 gives z,a,b,c; replacing
        // index 1 gives z,y,b,c; Remove(c) gives z,y,b, and the second Remove finds nothing and
        // returns false.
        Assert.Equal(new[] { "z", "y", "b" }, person.Items.ConvertAll(i => i.Name));
        Assert.Equal(3, items.Get("Count"));

        var copy = new Item[4];
        // Copying at index 1 leaves copy[0] null, followed by the three names in list order.
        items.CopyTo(copy, 1);
        Assert.Equal(new[] { null, "z", "y", "b" }, Array.ConvertAll(copy, i => i == null ? null : i.Name));

        ((ICollection<Item>)items).Clear();
        Assert.Empty(person.Items);
    }

    [Fact]
    public void Job4_ArraysReplaceOnlyAndPlainCollectionsAppendOnly()
    {
        var person = Person.Create();
        var factory = new ModelFactory(new ModelTreeTemplateBuilder());
        var model = factory.GetModel(person);
        var slots = model.GetCollection(x => x.Slots);
        var bag = model.GetCollection(x => x.Bag);
        var item = new Item { Name = "n" };

        slots[0] = (IModel<Item>)factory.GetModel(null, item);
        Assert.Same(item, person.Slots[0]);
        // Replacing a slot leaves the array length at 1.
        Assert.Equal(1, slots.Get("Count"));
        Assert.Throws<NotSupportedException>(() => slots.Add(new Item()));
        Assert.Throws<NotSupportedException>(() => ((ICollection<Item>)slots).Clear());

        bag.Add(item);
        Assert.Contains(item, person.Bag);
        Assert.Throws<NotSupportedException>(() => bag.Insert(0, (IModel<Item>)factory.GetModel(null, new Item())));
    }

    [Fact]
    public void Job4_CollectionsOfNonCandidatesComeBackAsTheyAre()
    {
        var person = Person.Create();
        var model = new ModelFactory(new AffectedModelTemplateBuilder()).GetModel(person);

        Assert.Same(person.Numbers, model.Get("Numbers"));
        Assert.Same(person.Tags, model.Get("Tags"));
    }

    [Fact]
    public void Job5_ChangeNotification()
    {
        var builder = new AffectedModelTemplateBuilder();
        // After this call, setting Age also raises Name.
        builder.Affects(typeof(Person), "Name", new[] { "Age" });
        builder.Affects(typeof(Address), "Zip", new[] { "City" });
        var person = Person.Create();
        var model = new ModelFactory(builder).GetModel(person);
        var names = Record(model);

        model.Set("Age", 31);
        // Setting the same value again raises nothing, so Age and Name each appear only once.
        model.Set("Age", 31);
        // A change inside the nested Address is raised on the root with an "Address." prefix; City
        // also raises Zip.
        model.Get(x => x.Address).Set("City", "Rome");
        var items = model.GetCollection(x => x.Items);
        items.Add(new Item());
        // Both the Add and the change to an item's Name raise "Items" on the root.
        items[0].Set("Name", "x");

        Assert.Equal(new[] { "Age", "Name", "Address.Zip", "Address.City", "Items", "Items" }, names);
    }

    [Fact]
    public void Job6_Formulas()
    {
        var builder = new FormulaModelTemplateBuilder();
        var language = builder.For<Person>();
        // The returned handle lets later formulas reuse Label, either through Evaluate or through
        // AsFunc.
        var label = language.CreateFormula("Label", x => x.Name + "@" + x.Address.City);
        language.CreateFormula("Shout", x => label.Evaluate().ToUpper());
        language.CreateFormula("Twice", x => label.AsFunc()(x) + label.AsFunc()(x));
        var model = new ModelFactory(builder).GetModel(Person.Create());
        var names = Record(model);

        Assert.Equal("ANN@OSLO", model.Get("Shout"));
        Assert.Equal("Ann@OsloAnn@Oslo", model.Get("Twice"));
        // Changing a nested value that Label reads raises Label and the two formulas built on it.
        model.Get(x => x.Address).Set("City", "Rome");
        Assert.Equal("Ann@Rome", model.Get("Label"));
        Assert.Contains("Label", names);
        Assert.Contains("Shout", names);
        Assert.Contains("Twice", names);
        // Writing a formula throws NotSupportedException.
        Assert.Throws<NotSupportedException>(() => model.Set("Label", "x"));
    }

    [Fact]
    public void Job7_NewPropertiesLiveInTheirModel()
    {
        var builder = new FormulaModelTemplateBuilder();
        builder.For<Person>().CreateProperty<int>("Score");
        var factory = new ModelFactory(builder);
        var person = Person.Create();
        var first = factory.GetModel(person);
        // Both models wrap the same person, yet Score set on one stays 0 on the other.
        var second = factory.GetModel(person);

        Assert.Equal(0, first.Get("Score"));
        first.Set("Score", 7);
        Assert.Equal(7, first.Get("Score"));
        Assert.Equal(0, second.Get("Score"));
    }

    [Fact]
    public void Job8_ChangeCallbacks()
    {
        var builder = new FormulaModelTemplateBuilder();
        var seen = new List<object>();
        builder.For<Person>().WhenChanged("Name", m => seen.Add(m.GetValue().Name));
        // Two callbacks for one member run in the order they were registered: first the name, then
        // the model itself.
        builder.For<Person>().WhenChanged("Name", m => seen.Add(m));
        var factory = new ModelFactory(builder);
        var model = factory.GetModel(Person.Create());
        // Registered after the factory has built a model; the model created at the next Set("Age")
        // still runs this callback.
        builder.For<Person>().WhenChanged("Age", m => seen.Add(m.GetValue().Age));

        model.Set("Name", "Bob");
        factory.GetModel(Person.Create()).Set("Age", 9);

        Assert.Equal(new object[] { "Bob", model, 9 }, seen);
        // Registration checks the member name at once and throws KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => builder.For<Person>().WhenChanged("Missing", m => { }));
    }

    [Fact]
    public void Job9_Validation()
    {
        var engine = new Engine();
        // The {0} in the message is filled with the failing value, so Age -1 reads as "Age -1 is
        // negative".
        engine.AddRule<Person, int>(x => x.Age, age => age >= 0, "Age {0} is negative");
        var model = new ModelFactory(new ValidationModelTemplateBuilder(engine)).GetModel(new Person { Age = -1 });
        var errors = (IDataErrorInfo)model;

        // No write has happened yet, so validation has not run and the error is null.
        Assert.Null(errors["Age"]);
        // Writing Name validates the whole object, so the Age rule now fails and its message
        // appears.
        model.Set("Name", "Ann");
        Assert.Equal("Age -1 is negative", errors["Age"]);
        Assert.Null(errors["Name"]);
        model.Set("Age", 4);
        // After Age is set to 4 the rule passes and the error clears.
        Assert.Null(errors["Age"]);
    }

    [Fact]
    public void Factory_RefusesNonCandidatesAndASecondFactory()
    {
        var builder = new ModelTreeTemplateBuilder();
        var factory = new ModelFactory(builder);
        factory.GetModel(Person.Create());

        // The explicit type argument is needed because a bare null gives no type to infer; the
        // fact expects ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => factory.GetModel<Person>(null));
        // A List<int> is not accepted as a model root.
        Assert.Throws<InvalidOperationException>(() => factory.GetModel(new List<int>()));
        // The builder already serves the first factory, so a second factory built on it throws
        // when it creates a model.
        Assert.Throws<InvalidOperationException>(() => new ModelFactory(builder).GetModel(Person.Create()));
    }

    [Fact]
    public void Tree_NestedModelFollowsASetOfItsMember()
    {
        var model = new ModelFactory(new ModelTreeTemplateBuilder()).GetModel(Person.Create());
        var address = new Address();

        // This Get creates the nested model first; after the Set, the fact expects the nested
        // model to wrap the new Address instead of the one read here.
        model.Get(x => x.Address);
        model.Set(x => x.Address, address);
        Assert.Same(address, model.Get(x => x.Address).GetValue());
    }
}
