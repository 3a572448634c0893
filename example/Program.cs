// A caller's part: a validating model of an order, with a rule, a formula and a change handler.
// Usage: dotnet run --project example [quantity]
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Polymod;
using Polymod.RulesEngine;
using Polymod.TemplateBuilders;

var engine = new Engine();
engine.AddRule<Order, int>(x => x.Quantity, q => q > 0, "Quantity must be positive, not {0}");

var builder = new ValidationModelTemplateBuilder(engine);
builder.For<Order>().CreateFormula("Total", x => x.Quantity * x.Price);

var model = new ModelFactory(builder).GetModel(new Order { Quantity = 2, Price = 2.5m });
var raised = new List<string>();
((INotifyPropertyChanged)model).PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

model.Set("Quantity", args.Length > 0 ? int.Parse(args[0]) : -3);

Console.WriteLine("Total: " + model.Get("Total"));
Console.WriteLine("Raised: " + string.Join(", ", raised));
Console.WriteLine("Quantity error: " + (((IDataErrorInfo)model)["Quantity"] ?? "none"));

public class Order
{
    public int Quantity { get; set; }
    public decimal Price { get; set; }
}
