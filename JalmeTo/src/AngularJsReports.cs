/*
 * Renders HTML report templates written in a subset of AngularJS markup against a .NET data
 * object. The template is loaded with HtmlAgilityPack and walked recursively: `{{ }}` text,
 * `ng-if` and `ng-repeat` sources with calls are evaluated as ECMAScript in one static Jurassic
 * engine. `ng-class`, `ng-bind` and plain `ng-repeat` sources are resolved in C# by dictionary and
 * reflection lookups. Repeated items get nested ExpandoObject scopes linked through `$parent`, and
 * before each script evaluation the current scope is copied into the engine as globals. The
 * engine, its helper functions and any custom functions added to `Object.prototype` are shared by
 * every call and persist between templates.
 */
using System.Collections;
using System.ComponentModel;
using System.Dynamic;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Jurassic;
using Jurassic.Library;

namespace JalmeTo;

/// <summary>
/// All members are static, so every template rendered in the process uses the same engine and sees
/// globals left behind by earlier scopes until they are overwritten.
/// </summary>
public class AngularJsReports
{
    //Json
    private enum JSONOperatorType
    {
        None,
        Equals,
        NotEquals,
        GreaterThan,
        GreaterThanOrEqual,
        LessThan,
        LessThanOrEqual
    }

    /// <summary>
    /// Characters that `ParseJSONObject` treats as structure when they appear outside a quoted run.
    /// </summary>
    private static readonly char[] _jSONSpecial;
    /// <summary>
    /// Both quote kinds toggle the same flag, so a string opened with `'` is closed by `"` as well.
    /// </summary>
    private static readonly char[] _jSONStrings;
    /// <summary>
    /// Every one of these characters found anywhere in an `ng-class` condition is appended to its
    /// operator string.
    /// </summary>
    private static readonly char[] _jSONOperators;
    /// <summary>
    /// Method names stripped as `.name()` calls before evaluation; the array is empty, so
    /// `RemoveESUnsupported` leaves scripts unchanged.
    /// </summary>
    private static readonly string[] _unsupportedES;
    /// <summary>
    /// Plain text replacements applied to every script, so `d.Locale()` is evaluated as
    /// `d.FormatDate()`.
    /// </summary>
    private static readonly Dictionary<string, string> _replacementES;
    /// <summary>
    /// String comparisons in `EvaluateOperation` follow the current culture's rules.
    /// </summary>
    private static readonly Comparer _comparer;

    //Jscript
    private static readonly Regex _angularJSLookup;
    /// <summary>
    /// Single engine holding the helper functions, custom functions and the scope globals of
    /// whichever call ran last.
    /// </summary>
    private static readonly ScriptEngine _engine;

    static AngularJsReports()
    {
        _jSONSpecial = new char[]
        {
            '{', '}', '[', ']', ':', ',', ';', '\'', '"'
        };

        _jSONStrings = new char[]
        {
            '\'', '"'
        };

        _jSONOperators = new char[]
        {
            '>', '<', '=', '!'
        };

        _unsupportedES = Array.Empty<string>();

        _replacementES = new Dictionary<string, string>
        {
            {"Locale()", "FormatDate()"}
        };

        _comparer = new Comparer(CultureInfo.CurrentCulture);

        // The lookbehind and lookahead leave the braces out of the match, and the lazy `.*?` stops
        // at the first `}}`, so `a {{x}} b {{y}}` yields `x` and `y`.
        _angularJSLookup = new Regex(@"(?<={{).*?(?=}})");
        _engine = new ScriptEngine();
        _engine.EnableExposedClrTypes = true;
        // Runs once, after the engine exists, so every template can rely on `Format`, `toDate`,
        // `sum` and `FormatDate`.
        SetESEngineFoundationMethods();
    }

    /// <summary>
    /// Custom functions are installed before the tree walk so template expressions can call them,
    /// and they stay on `Object.prototype` for later calls. A null result from the walk becomes an
    /// empty string.
    /// </summary>
    public static string ParseReportTemplate(string template, object scope,
        Dictionary<string, string> functions = null)
    {
        HtmlDocument html = new HtmlDocument { OptionFixNestedTags = true, OptionCheckSyntax = false };
        html.LoadHtml(template);
        if (functions != null)
            SetESEngineFunctions(functions);

        var result = ParseReportTemplate(html.DocumentNode, scope);

        return result == null ? "" : result.OuterHtml;
    }

    /// <summary>
    /// Processes one node and then its children in place. It returns null when the node was removed
    /// by `ng-if` or filled by `ng-bind`/`ng-bind-html`, and in the bound case its children are not
    /// walked. The `ng-repeat` loop below uses a null result to skip inserting a clone.
    /// </summary>
    public static HtmlNode ParseReportTemplate(HtmlNode node, object scope)
    {
        //Parse the direct replacements
        if (node.NodeType == HtmlNodeType.Text)
        {
            // Only text nodes are scanned for `{{ }}`; attribute values are not interpolated.
            if (node.InnerHtml.Contains("{{"))
                node.InnerHtml = DoNgReplacements(node.InnerHtml, scope);
        }

        //Remove depending on ng-if
        if (node.Attributes.Contains("ng-if"))
        {
            if (!ParseNgIf(node.Attributes["ng-if"].Value, scope))
            {
                // Removing the node here does not disturb the parent's loop, because that loop
                // iterates over a copied list.
                node.ParentNode.ChildNodes.Remove(node);
                return null;
            }
        }

        //Modify depending on ng-class
        if (node.Attributes.Contains("ng-class"))
        {
            // `ng-class` is applied before the bind checks, so a bound element still gets its
            // classes.
            ParseNgClass(node, node.Attributes["ng-class"].Value, scope);
        }

        //Parse ng-bind
        if (node.Attributes.Contains("ng-bind"))
        {
            ParseNgBind(node, node.Attributes["ng-bind"].Value, scope);
            return null;
        }

        if (node.Attributes.Contains("ng-bind-html"))
        {
            ParseNgBindHtml(node, node.Attributes["ng-bind-html"].Value, scope);
            return null;
        }

        // Copied because `ng-repeat` inserts clones into and removes the template from
        // `node.ChildNodes` while this loop runs.
        List<HtmlNode> nodes = new List<HtmlNode>(node.ChildNodes);

        //Recursive call to attach child nodes
        foreach (HtmlNode child in nodes)
        {
            if (child.Attributes.Contains("ng-repeat"))
            {
                // Expects the form `alias in source`: `row in report.Rows` gives entry `row` and
                // source `report.Rows`. The word `in` and anything after the third word are
                // ignored, and fewer than three words throws.
                string[] split = child.Attributes["ng-repeat"].Value.Split(new string[] { " " },
                    StringSplitOptions.RemoveEmptyEntries);
                string entry = split[0];
                string sourceVar = split[2];

                object dataSource;
                // A source containing `(` is run as script. The greedy regex takes everything
                // before the last dot, so `report.Rows.sum()` gives `report.Rows`, and that object
                // is stored under the key `this` in a fresh scope with `$index` 0.
                if (sourceVar.Contains("("))
                {
                    string regex = @"(.+)\.";
                    Match match = Regex.Match(sourceVar, regex);
                    string sourceFuncVar = match.Groups[1].Value;
                    object functionParentData = ParseScopeVariable(sourceFuncVar, scope);
                    ExpandoObject dataSourceScope = SetScope(scope, functionParentData, 0, "this");
                    var jsResult = CallJsFunction(sourceVar, dataSourceScope);
                    // The script result is turned back into .NET data: arrays become `object[]`
                    // and plain objects become ExpandoObjects.
                    dataSource = CleanseJurassicData(jsResult);
                }
                else
                {
                    dataSource = ParseScopeVariable(sourceVar, scope);
                }

                int i = 0;
                // The source must be a sequence of reference-type items; a list of value types
                // such as ints is not an `IEnumerable<object>`, and the cast fails.
                foreach (object entryData in (IEnumerable<object>)dataSource)
                {
                    // Each item gets its own child scope, with `$index` counting from 0 and the
                    // item under the alias.
                    object ng_repeatScope = SetScope(scope, entryData, i++, entry);
                    HtmlNode newNode = child.Clone();
                    object newData = ParseReportTemplate(newNode, ng_repeatScope);
                    if (newData != null)
                    {
                        // Each clone goes just before the template, so clones keep source order
                        // and the template stays last until it is removed below.
                        node.ChildNodes.Insert(node.ChildNodes.IndexOf(child), newNode);
                    }
                }

                // The template itself is removed so it never renders with unresolved repeat
                // markup.
                node.ChildNodes.Remove(child);
            }
            else
            {
                // Children without `ng-repeat` are walked with the unchanged scope.
                ParseReportTemplate(child, scope);
            }
        }

        return node;
    }

    /// <summary>
    /// Follows `$parent` links until the first value that is not an ExpandoObject, which is the
    /// caller's root data object. It expects a scope built by `SetScope`.
    /// </summary>
    private static object resetScope(object scope)
    {
        object result = scope;
        do
        {
            result = ((IDictionary<string, object>)result)["$parent"];
        } while (result.GetType() == typeof(ExpandoObject));

        return result;
    }

    /// <summary>
    /// Builds a child scope holding only three keys: the outer scope under `$parent`, the position
    /// under `$index` and the item under its alias. In nested repeats the outer item is reached as
    /// `$parent.row`.
    /// </summary>
    private static ExpandoObject SetScope(object oldScope, object newScope, int index,
        string scopeName)
    {
        dynamic scopedVar = new ExpandoObject();
        ((IDictionary<string, object>)scopedVar)["$parent"] = oldScope;
        ((IDictionary<string, object>)scopedVar)["$index"] = index;
        ((IDictionary<string, object>)scopedVar)[scopeName] = newScope;

        return scopedVar;
    }

    /// <summary>
    /// A `{...}` attribute is one rule set. A `[...]` attribute is a list whose elements must each
    /// be rule-set dictionaries, or the cast in the loop fails.
    /// </summary>
    private static void ParseNgClass(HtmlNode node, string attributeValue, object scope)
    {
        object rules = ParseJSONObject(attributeValue);

        if (rules is Dictionary<string, object>)
            ParseNgClass(node, (Dictionary<string, object>)rules, scope);
        else
        {
            foreach (Dictionary<string, object> dictR in (IEnumerable)rules)
                ParseNgClass(node, dictR, scope);
        }
    }

    /// <summary>
    /// Keys are class names and values are conditions. For `row.Count&gt;=3` the operator is
    /// `&gt;=` and the split gives `row.Count` and `3`, which resolve to the property value and the
    /// literal `"3"`. Whitespace is not trimmed, so `row.Count &gt;= 3` looks up `Count ` and falls
    /// back to the literal text.
    /// </summary>
    private static void ParseNgClass(HtmlNode node, Dictionary<string, object> rule, object scope)
    {
        foreach (KeyValuePair<string, object> dictRule in rule)
        {
            string operation = "";
            foreach (char chr in dictRule.Value.ToString())
                operation += _jSONOperators.Contains(chr) ? chr.ToString() : "";
            var ruleValueRHS = dictRule.Value.ToString().Split(new string[] { operation },
                StringSplitOptions.RemoveEmptyEntries);
            if (EvaluateOperation(ParseOperationValue(ruleValueRHS[0], scope),
                    ruleValueRHS.Length > 1 ? ParseOperationValue(ruleValueRHS[1], scope) : null,
                    ParseOpType(operation)))
                node.AddClass(dictRule.Key);
        }
    }

    /// <summary>
    /// The scope is loaded first because the expression may read any of its names. The `!!` wrapper
    /// turns JavaScript truthiness into a boolean, so `row.Items.length` of 0 hides the element.
    /// </summary>
    private static bool ParseNgIf(string attributeValue, object scope)
    {
        SetESEngineScope(scope);
        var result = ParseESScript(attributeValue);
        return (bool)_engine.Evaluate($"!!({result})");
    }

    /// <summary>
    /// The value is HTML-encoded so it shows as text. A null value keeps the existing content. An
    /// unresolved path renders as its own text, so `ng-bind="missing.name"` shows `missing.name`.
    /// </summary>
    private static void ParseNgBind(HtmlNode node, string attributeValue, object scope)
    {
        var value = ParseOperationValue(attributeValue, scope);
        if (value != null)
            node.InnerHtml = WebUtility.HtmlEncode(value.ToString());
    }

    /// <summary>
    /// Same lookup as `ng-bind`, but the value is inserted as raw markup without encoding.
    /// </summary>
    private static void ParseNgBindHtml(HtmlNode node, string attributeValue, object scope)
    {
        var value = ParseOperationValue(attributeValue, scope);
        if (value != null)
            node.InnerHtml = value.ToString();
    }

    /// <summary>
    /// Falls back to the literal text, so for non-null input it never returns null; this is how
    /// numeric literals in `ng-class` conditions reach `EvaluateOperation` as strings.
    /// </summary>
    private static object ParseOperationValue(string ruleValueEntry, object scope)
    {
        return ParseScopeVariable(ruleValueEntry, scope) ?? ruleValueEntry;
    }

    //Now supports nested data, included nested TypeInformation 
    private static object ParseScopeVariable(string name, object scope)
    {
        // Searches the current scope first, then the root object. Intermediate repeat scopes are
        // reached only through an explicit `$parent.` prefix.
        object result = TraverseScopeVariable(name, scope);

        if (result == null)
            result = TraverseScopeVariable(name, resetScope(scope));

        return result;
    }

    /// <summary>
    /// The reversed push makes pops come out left to right: `row.Total.Value` seeks `row`, then
    /// `Total`, then `Value`. ExpandoObjects are read by key and other objects by public property,
    /// and both matches are case-sensitive. A missing segment, or a found value that is null,
    /// returns null. An empty path returns the scope itself.
    /// </summary>
    private static object TraverseScopeVariable(string name, object scope)
    {
        var nested = new Stack<string>(name
            .Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries).Reverse());

        object value = scope;

        while (nested.Count > 0)
        {
            string seek = nested.Pop();
            if (value is ExpandoObject)
            {
                if (((IDictionary<string, object>)value).ContainsKey(seek))
                    value = ((IDictionary<string, object>)value)[seek];
                else
                    return null;
            }
            else
            {
                PropertyInfo pi = value.GetType().GetProperty(seek);
                if (pi != null)
                    value = pi.GetValue(value, null);
                else
                    return null;
            }
        }

        return value;
    }

    /// <summary>
    /// Loose and strict JavaScript forms map to the same test. Any other string, including an empty
    /// one or a mixed run like `=!` collected from operands, maps to `None`.
    /// </summary>
    private static JSONOperatorType ParseOpType(string opType)
    {
        switch (opType)
        {
            case "==":
            case "===":
                return JSONOperatorType.Equals;
            case "!=":
            case "!==":
                return JSONOperatorType.NotEquals;
            case ">":
                return JSONOperatorType.GreaterThan;
            case ">=":
                return JSONOperatorType.GreaterThanOrEqual;
            case "<":
                return JSONOperatorType.LessThan;
            case "<=":
                return JSONOperatorType.LessThanOrEqual;
            default:
                return JSONOperatorType.None;
        }
    }

    //"{<key>: <var.x.x>, <key>: {<var.x.x> == 1}, <key>: <var.x.x> == 1, <key>: {<var.x.x> == 1, <var.y.y> == 2}}" 
    private static object ParseJSONObject(string jSON)
    {
        object result = null;
        bool isRoot = true;
        bool stringFlag = false;
        bool nestedFlag = false;


        StringBuilder stringBuilder = new StringBuilder();
        string dictKey = "";

        // In dictionary mode, characters outside quotes and not in the special set accumulate,
        // spaces included. `:` ends a key, and other special characters store the text under that
        // key, so `{done:row.Done==true,late:row.Late}` gives the keys `done` and `late`.
        for (int i = 0; i < jSON.Length; i++)
        {
            char chr = jSON[i];
            if (i == 0)
            {
                if (chr == '{')
                    result = new Dictionary<string, object>();
                else if (chr == '[')
                {
                    result = new List<object>();
                    isRoot = false;
                }
                else
                    throw new System.InvalidCastException("The JSON string " + jSON + " is malformed");
            }
            else if (isRoot)
            {
                // Quote characters only switch string mode and are never kept in the key or value
                // text.
                if (_jSONStrings.Contains(chr))
                    stringFlag = !stringFlag;
                else if (stringFlag || !_jSONSpecial.Contains(chr))
                    stringBuilder.Append(chr);
                else if (_jSONSpecial.Contains(chr))
                {
                    if (nestedFlag && chr == '{')
                    {
                        int subEnd = jSON.IndexOf('}', i);
                        ((IDictionary<string, object>)result)[dictKey]
                            = ParseJSONObject(jSON.Substring(i, (subEnd + 1) - i));
                        i = subEnd;
                    }
                    else if (nestedFlag && chr == '[')
                    {
                        int subEnd = jSON.IndexOf(']', i);
                        ((IDictionary<string, object>)result)[dictKey]
                            = ParseJSONObject(jSON.Substring(i, (subEnd + 1) - i));
                        i = subEnd;
                    }
                    else if (chr == ':')
                        dictKey = stringBuilder.ToString();
                    else
                    {
                        ((IDictionary<string, object>)result)[dictKey] = stringBuilder.ToString();
                        dictKey = "";
                    }

                    // The buffer is reset after every structural character, whether or not it was
                    // used.
                    stringBuilder = new StringBuilder();
                }
            }
            else
            {
                // In list mode only `{` and `[` matter. Each element runs to the first matching
                // closer found by `IndexOf`, so elements cannot nest deeper, and any other
                // characters between elements are skipped.
                if (chr == '{')
                {
                    int subEnd = jSON.IndexOf('}', i);
                    ((List<object>)result).Add(ParseJSONObject(jSON.Substring(i, (subEnd + 1) - i)));
                    i = subEnd;
                }
                else if (chr == '[')
                {
                    int subEnd = jSON.IndexOf(']', i);
                    ((List<object>)result).Add(ParseJSONObject(jSON.Substring(i, (subEnd + 1) - i)));
                    i = subEnd;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// When exactly one side is a string, it is converted to the other side's type with its
    /// TypeDescriptor converter. An int 5 against `"3"` becomes 5 against 3, so `&gt;` is true. A
    /// string that cannot be converted throws.
    /// </summary>
    private static bool EvaluateOperation(object value1, object value2, JSONOperatorType opType)
    {
        if (value2 != null)
        {
            if (value1 is string && (value2 is not string))
                value1 = TypeDescriptor.GetConverter(value2.GetType()).ConvertFrom(value1);
            else if ((value1 is not string) && value2 is string)
                value2 = TypeDescriptor.GetConverter(value1.GetType()).ConvertFrom(value2);
        }

        // The comparison runs before the switch for every operator. `Comparer` orders null below
        // any value, and non-string operands must be comparable with each other.
        int result = _comparer.Compare(value1, value2);
        switch (opType)
        {
            case JSONOperatorType.None:
                return value1 != null;
            case JSONOperatorType.Equals:
                return result == 0;
            case JSONOperatorType.NotEquals:
                return result != 0;
            case JSONOperatorType.GreaterThan:
                return result > 0;
            case JSONOperatorType.GreaterThanOrEqual:
                return result >= 0;
            case JSONOperatorType.LessThan:
                return result < 0;
            case JSONOperatorType.LessThanOrEqual:
                return result <= 0;
            default:
                return false;
        }
    }

    //ECMAScript
    private static string DoNgReplacements(string text, object scope)
    {
        // The scope is reloaded into the engine for each match, and every occurrence of the same
        // `{{expr}}` is replaced at once. A JavaScript null renders as an empty string, and the
        // result is encoded so it stays text.
        foreach (Match scopeSeek in _angularJSLookup.Matches(text))
        {
            string fundata = ParseESScript(scopeSeek.Value);
            SetESEngineScope(scope);
            var value = _engine.Evaluate(fundata);
            text = text.Replace("{{" + scopeSeek.Value + "}}",
                WebUtility.HtmlEncode(value is Null ? "" : value.ToString()));
        }

        return text;
    }

    /// <summary>
    /// Loads the scope as globals before evaluating, so the `this` key set by the `ng-repeat`
    /// branch becomes a global of that name.
    /// </summary>
    private static object CallJsFunction(string function, object scope)
    {
        SetESEngineScope(scope);
        string fundata = ParseESScript(function);
        return _engine.Evaluate(fundata);
    }

    /// <summary>
    /// Turns engine results into .NET values. Arrays become `object[]` and objects whose runtime
    /// type is exactly `ObjectInstance` become ExpandoObjects, both recursively. Strings and value
    /// types such as numbers and booleans pass through unchanged, and any other class, including
    /// the engine itself, becomes null.
    /// </summary>
    private static object CleanseJurassicData(object data)
    {
        object results;
        if (data.GetType().FullName == "Jurassic.ScriptEngine")
        {
            return null;
        }
        else if (data.GetType().IsClass && data.GetType().FullName != "System.String")
        {
            if (data.GetType() == typeof(ArrayInstance))
            {
                ArrayInstance newData = (ArrayInstance)data;
                object[] entries = new object[(int)newData.Length];
                for (int i = 0; i < newData.Length; i++)
                {
                    entries[i] = CleanseJurassicData(((ObjectInstance)newData)[i]);
                }

                results = entries;
            }
            else if (data.GetType() == typeof(ObjectInstance))
            {
                ObjectInstance newData = (ObjectInstance)data;
                IDictionary<string, object> entries = new ExpandoObject();
                foreach (PropertyNameAndValue keyPair in newData.Properties)
                {
                    object value = keyPair.Value;
                    if (value != null)
                    {
                        object cleansedData = CleanseJurassicData(value);
                        // A property whose converted value is null is dropped, unless its script
                        // value was JavaScript null, which is kept as a null entry.
                        if (cleansedData != null || value is Null)
                        {
                            entries[keyPair.Key.ToString()] = cleansedData;
                        }
                    }
                }

                results = entries;
            }
            else
                return null;
        }
        else
            results = data;

        return results;
    }

    /// <summary>
    /// Replacements run before removals, so a name introduced by a replacement could still be
    /// stripped.
    /// </summary>
    private static string ParseESScript(string script)
    {
        return RemoveESUnsupported(ReplaceESUnsupported(script));
    }

    private static string RemoveESUnsupported(string script)
    {
        foreach (string func in _unsupportedES)
            script = script.Replace("." + func + "()", "");
        return script;
    }

    private static string ReplaceESUnsupported(string script)
    {
        foreach (KeyValuePair<string, string> func in _replacementES)
            script = script.Replace(func.Key, func.Value);
        return script;
    }

    /// <summary>
    /// Installs the globals and prototype helpers that templates and `FormatDate` depend on. Both
    /// name tables hold full names followed by short ones: 12 and 12 for months, 7 and 7 for days.
    /// </summary>
    private static void SetESEngineFoundationMethods()
    {
        _engine.Evaluate(
            "var MONTH_NAMES = ['January', 'February', 'March', 'April', 'May', 'June', 'July', 'August', 'September', 'October', 'November', 'December', 'Jan', 'Feb', 'Mar', 'Apr', 'May', 'Jun', 'Jul', 'Aug', 'Sep', 'Oct', 'Nov', 'Dec'];");
        _engine.Evaluate(
            "var DAY_NAMES = ['Sunday', 'Monday', 'Tuesday', 'Wednesday', 'Thursday', 'Friday', 'Saturday', 'Sun', 'Mon', 'Tue', 'Wed', 'Thu', 'Fri', 'Sat'];");
        _engine.Evaluate(
            @"function $nll(value) {
                return typeof value !== 'undefined' && value !== null;
            }");
        _engine.Evaluate(
            @"function LZ(x) {
                return (x < 0 || x > 9 ? '' : '0') + x;
            }");
        // `Format` groups runs of the same character into tokens and looks each one up in `value`;
        // unknown tokens such as `/` are copied as they are. For day 5 of month 3, `dd/MM` gives
        // `05/03`. A year shorter than four digits is treated as an offset from 1900. The early
        // `t`/`tt` entries are overwritten with AM/PM, and `h` maps hour 0 to 12 and hours 13 to
        // 23 down by 12.
        _engine.Evaluate(
            @"Date.prototype.Format = function (format) {
                format = format + '';
                var result = '';
                var i_format = 0;
                var current = '';
                var token = '';
                var year = this.getYear() + '';
                var month = this.getMonth() + 1;
                var date = this.getDate();
                var day = this.getDay();
                var hour = this.getHours();
                var minute = this.getMinutes();
                var second = this.getSeconds();
                var value = new Object();
                if (year.length < 4) {
                    year = '' + (year - 0 + 1900);
                }
                value['y'] = '' + year;
                value['yy'] = year.substring(2, 4);
                value['yyy'] = year.substring(1, 4);
                value['yyyy'] = year;
                value['M'] = month;
                value['MM'] = LZ(month);
                value['MMM'] = MONTH_NAMES[month - 1].substring(0, 3);
                value['MMMM'] = MONTH_NAMES[month - 1];
                value['NNN'] = MONTH_NAMES[month + 11];
                value['dd'] = LZ(date);
                value['ddd'] = DAY_NAMES[day].substring(0, 3);
                value['dddd'] = DAY_NAMES[day];
                value['E'] = DAY_NAMES[day + 7];
                value['EE'] = DAY_NAMES[day];
                value['H'] = hour;
                value['HH'] = LZ(hour);
                value['m'] = minute;
                value['mm'] = LZ(minute);
                value['s'] = second;
                value['ss'] = LZ(second);
                value['t'] = second;
                value['tt'] = LZ(second);
                if (hour === 0) { value['h'] = 12; } else if (hour > 12) { value['h'] = hour - 12; } else { value['h'] = hour; }
                value['hh'] = LZ(value['h']);
                if (hour > 11) { value['tt'] = 'PM'; } else { value['tt'] = 'AM'; }
                value['t'] = value['tt'].substring(0, 1);
                while (i_format < format.length)
                {
                    current = format.charAt(i_format);
                    token = '';
                    while (format.charAt(i_format) === current && i_format < format.length)
                    {
                        token += format.charAt(i_format++);
                    }
                    if ($nll(value[token])) {
                        result = result + value[token];
                    } else
                    {
                        result = result + token;
                    }
                }
                return result;
            };");
        // Splits on every non-digit, so a `year-month-day hour:minute:second` string yields six
        // numbers. The month is lowered by one because JavaScript months start at 0.
        _engine.Evaluate(
            @"String.prototype.toDate = function () {
                var segs = this.split(/[^0-9]/);
                return new Date(Date.UTC(segs[0], segs[1] - 1, segs[2], segs[3], segs[4], segs[5]));
            };");
        // Templates never reach this method by its name, because `_replacementES` rewrites
        // `Locale()` to `FormatDate()` first.
        _engine.Evaluate(
            @"Date.prototype.Locale = function () {
                return this.toLocaleString(window.locale, { hour12: true });
            };");
        // Starts the reduction at 0, so an empty array sums to 0.
        _engine.Evaluate(
            @"Array.prototype.sum = function() {return this.reduce( function(a,b) {return a+b;}, 0 )}");
        // Defined on `Object.prototype` so it can be called on strings as well as dates. A
        // non-Date is parsed with `toDate` first, then formatted as a 12-hour time with AM/PM.
        _engine.Evaluate(
            @"Object.prototype.FormatDate = function(){
                var result = this;
                if(!(this instanceof Date))
                {
                    result = this.toDate();
                }
                return result.Format('dd/MM/yyyy hh:mm:ss tt');
            }");
    }

    /// <summary>
    /// Copies each top-level scope entry into an engine global. Collections become script arrays;
    /// strings and DateTime are passed unchanged; other values with public properties, and
    /// ExpandoObjects, become script objects; the rest, such as numbers, are passed unchanged.
    /// Strings and DateTime are tested before the property test because both have public properties
    /// and would otherwise become plain objects. Globals are never cleared, so names from earlier
    /// scopes stay visible. The nested overload below maps null to JavaScript null; this top-level
    /// one has no null branch.
    /// </summary>
    private static void SetESEngineScope(object scope)
    {
        if (scope is ExpandoObject)
        {
            foreach (KeyValuePair<string, object> keyPair in (IDictionary<string, object>)scope)
            {
                object finalObject;
                if (keyPair.Value is ICollection)
                    finalObject = SetESEngineScopeArray((IEnumerable)keyPair.Value);
                else if (keyPair.Value is string || keyPair.Value is DateTime)
                    finalObject = keyPair.Value;
                else if (keyPair.Value.GetType().GetProperties().Length != 0 ||
                         keyPair.Value is ExpandoObject)
                    finalObject = SetESEngineScopeObject(keyPair.Value);
                else
                    finalObject = keyPair.Value;
                _engine.SetGlobalValue(keyPair.Key, finalObject);
            }
        }
        else
        {
            foreach (PropertyInfo propInfo in scope.GetType().GetProperties())
            {
                var value = propInfo.GetValue(scope, null);
                object finalObject;
                if (value is ICollection)
                    finalObject = SetESEngineScopeArray((IEnumerable)value);
                else if (value is string || value is DateTime)
                    finalObject = value;
                else if (value.GetType().GetProperties().Length != 0 || value is ExpandoObject)
                    finalObject = SetESEngineScopeObject(value);
                else
                    finalObject = value;
                _engine.SetGlobalValue(propInfo.Name, finalObject);
            }
        }
    }

    /// <summary>
    /// Fills one script object with the same rules as the global loader, except that null values
    /// become JavaScript `Null.Value`.
    /// </summary>
    private static void SetESEngineScope(ObjectInstance target, object scope)
    {
        if (scope is ExpandoObject)
        {
            foreach (KeyValuePair<string, object> keyPair in (IDictionary<string, object>)scope)
            {
                object finalObject;
                if (keyPair.Value is ICollection)
                    finalObject = SetESEngineScopeArray((IEnumerable)keyPair.Value);
                else if (keyPair.Value is null || keyPair.Value is string || keyPair.Value is DateTime)
                    finalObject = keyPair.Value ?? Null.Value;
                else if (keyPair.Value.GetType().GetProperties().Length != 0 ||
                         keyPair.Value is ExpandoObject)
                    finalObject = SetESEngineScopeObject(keyPair.Value);
                else
                    finalObject = keyPair.Value;

                target[keyPair.Key] = finalObject;
            }
        }
        else
        {
            foreach (PropertyInfo propertyInfo in scope.GetType().GetProperties())
            {
                var value = propertyInfo.GetValue(scope);
                object finalObject;
                if (value is ICollection)
                    finalObject = SetESEngineScopeArray((IEnumerable)value);
                else if (value is null || value is string || value is DateTime)
                    finalObject = value ?? Null.Value;
                else if (value.GetType().GetProperties().Length != 0 || value is ExpandoObject)
                    finalObject = SetESEngineScopeObject(value);
                else
                    finalObject = value;
                target[propertyInfo.Name] = finalObject;
            }
        }
    }

    /// <summary>
    /// Strings and items without public properties, such as numbers, are stored as they are; other
    /// items become script objects. An empty sequence is built with `Construct` and no arguments,
    /// and a non-empty one with `New` over the converted items.
    /// </summary>
    private static ArrayInstance SetESEngineScopeArray(IEnumerable scope)
    {
        List<object> entries = new List<object>();
        foreach (object item in scope)
        {
            if (item is not string && (item.GetType().GetProperties().Length != 0 || item is ExpandoObject))
                entries.Add(SetESEngineScopeObject(item));
            else
                entries.Add(item);
        }

        return entries.Count > 0 ? _engine.Array.New(entries.ToArray()) : _engine.Array.Construct(Array.Empty<object>());
    }

    /// <summary>
    /// Each call creates a fresh script object, so nested data is copied into the engine rather
    /// than exposed by reference.
    /// </summary>
    private static ObjectInstance SetESEngineScopeObject(object scope)
    {
        var item = _engine.Object.Construct();
        SetESEngineScope(item, scope);
        return item;
    }

    /// <summary>
    /// Each value must be script text that evaluates to a function. The key `Total` with
    /// `function(){ return this.sum(); }` makes `x.Total()` callable on every object, and it stays
    /// installed for all later templates.
    /// </summary>
    private static void SetESEngineFunctions(Dictionary<string, string> functions)
    {
        foreach (KeyValuePair<string, string> function in functions)
        {
            var script = $"Object.prototype.{function.Key} = {function.Value}";
            _engine.Evaluate(script);
        }
    }
}
