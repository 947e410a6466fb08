/*
 * Loads rules from an XML resource; each rule has an optional condition over shared properties and
 * a set of actions that write named values through InteractionSystem. A rule subscribes to every
 * property named in braces in its condition, and each time one changes it reevaluates and adds its
 * actions to, or takes them from, the sorted ActiveActions list. Each frame Update walks that list
 * one target at a time, averages the numeric values aimed at the target and moves it toward that
 * average no faster than the lowest speed among those actions, while text values are written at
 * once. A default action counts only when no other active action names the same target. Number
 * keys also flip or set a few fixed values.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;

public class PlantRuleSimulation : MonoBehaviour
{
    /// <summary>
    /// Filled once in Start; kept so the rules stay referenced after loading.
    /// </summary>
    private Rule[] RuleSet;
    public string RuleFile = "Rules/plantrules";
    /// <summary>
    /// Actions of every rule whose condition currently holds, sorted by Target after every change.
    /// </summary>
    private List<Action> ActiveActions = new List<Action>();

    public string RuleSetName = "Plant";

    /// <summary>
    /// TargetValue, Speed, TargetInstances, Numeric and DefaultAct collect one target's actions in
    /// Update and are read by CommitChange.
    /// </summary>
    private float TargetValue;
    private float Speed;
    private int TargetInstances;
    private bool Numeric;
    private Action DefaultAct;

    public enum Mode
    {
        runtime, compiled
    }

    /// <summary>
    /// Parent is set before Load because loading subscribes through Parent.gameObject and may
    /// activate actions at once.
    /// </summary>
    void Start()
    {
        TextAsset ta = (TextAsset)Resources.Load(RuleFile, typeof(TextAsset));
        if (ta == null)
        {
            Debug.LogError("Unable To Load Instruction File '" + RuleFile + "'");
            return;
        }

        XmlDocument doc = new XmlDocument();
        doc.LoadXml(ta.text);

        XmlNodeList lst = doc.GetElementsByTagName("rule");
        List<Rule> Rules = new List<Rule>();

        foreach (XmlNode N in lst)
        {
            Rule R = new Rule();
            R.Parent = this;
            R.Load(N);
            Rules.Add(R);
        }

        RuleSet = Rules.ToArray();
    }

    void Update()
    {
        // Keys 1 to 3 flip a value between "1" and "0"; any value other than "1" becomes "1".
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            if (InteractionSystem.GetValue("Stove 1 Hot Blast Valve.Valve State") == "1")
            {
                InteractionSystem.SetValue("Stove 1 Hot Blast Valve.Valve State", "0");
            }
            else
            {
                InteractionSystem.SetValue("Stove 1 Hot Blast Valve.Valve State", "1");
            }
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            if (InteractionSystem.GetValue("Stove 2 Hot Blast Valve.Valve State") == "1")
            {
                InteractionSystem.SetValue("Stove 2 Hot Blast Valve.Valve State", "0");
            }
            else
            {
                InteractionSystem.SetValue("Stove 2 Hot Blast Valve.Valve State", "1");
            }
        }
        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            if (InteractionSystem.GetValue("Stove 3 Hot Blast Valve.Valve State") == "1")
            {
                InteractionSystem.SetValue("Stove 3 Hot Blast Valve.Valve State", "0");
            }
            else
            {
                InteractionSystem.SetValue("Stove 3 Hot Blast Valve.Valve State", "1");
            }
        }
        // Keys 9 and 0 write fixed values.
        if (Input.GetKeyDown(KeyCode.Alpha9))
        {
            InteractionSystem.SetValue("Positioner.Cold Air Mix", "20");
        }
        if (Input.GetKeyDown(KeyCode.Alpha0))
        {
            InteractionSystem.SetValue("Positioner.Cold Air Mix", "80");
        }

        string LastTarget = string.Empty;

        // ActiveActions is kept sorted by Target, so each target's actions arrive as one
        // contiguous run and are committed together when the target changes.
        // A copy, since a rule told of a change made below adds or removes actions.
        foreach (Action A in ActiveActions.ToArray())
        {
            if (A.Target != LastTarget)
            {
                if (LastTarget != string.Empty)
                {
                    CommitChange(LastTarget);
                }
                DefaultAct = null;
                TargetValue = 0;
                TargetInstances = 0;
                Numeric = false;
                LastTarget = A.Target;
                // Starts high so the lowest action speed wins, e.g. speeds 1000 and 50 leave 50.
                Speed = 9999;
            }

            // Default actions are held aside and not counted among the target's instances.
            if (A.Act == Action.ActionType.defaultvalue)
            {
                DefaultAct = A;
            }
            else
            {
                TargetInstances++;

                if (A.Act == Action.ActionType.setvalue)
                {
                    ChangeValue(A.Target, A.Value, A);
                }

                if (A.Act == Action.ActionType.copyvalue)
                {
                    // A flow copies the source's value as it stands this frame.
                    ChangeValue(A.Target, InteractionSystem.GetValue(A.Source), A);
                }

                if (A.Act == Action.ActionType.calculation)
                {
                    if (A.RecalcNeeded)
                    {
                        if (A.Calc == null)
                        {
                            A.ParseCalc();
                        }

                        try
                        {
                            object tst = A.Calc.Evaluate();

                            if (tst != null)
                            {
                                A.Value = tst.ToString();
                            }
                            else
                            {
                                A.Value = string.Empty;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed evaluation keeps the last Value, which is still applied
                            // below.
                            Debug.LogWarning("Calculation Error In " + A.Source + " / " + ex.Message);
                        }
                    }
                    ChangeValue(A.Target, A.Value, A);
                }

                if (A.Speed < Speed)
                {
                    Speed = A.Speed;
                }
            }
        }

        if (LastTarget != string.Empty)
        {
            CommitChange(LastTarget);
        }
    }

    /// <summary>
    /// Numeric targets move toward the average, e.g. 40 and 60 average 50; with current 45, speed 2
    /// and deltaTime 0.5 the step is capped at 1, so 46 is written.
    /// </summary>
    private void CommitChange(string Targ)
    {
        // A numeric default is ramped like other values at its own speed; a default that is not
        // numeric is written at once.
        if (TargetInstances == 0 && DefaultAct != null)
        {
            try
            {
                TargetValue = float.Parse(DefaultAct.Value);
                TargetInstances = 1;
                Speed = DefaultAct.Speed;
                Numeric = true;
            }
            catch
            {
                InteractionSystem.SetValue(Targ, DefaultAct.Value);
                return;
            }
        }

        if (Numeric == true)
        {
            float Current = 0;
            try
            {
                // A current value that does not parse counts as 0.
                Current = float.Parse(InteractionSystem.GetValue(Targ));
            }
            catch
            {
            }

            float Target = TargetValue / TargetInstances;
            float Delta = Target - Current;

            if (Mathf.Abs(Delta) > Speed * Time.deltaTime)
            {
                if (Delta > 0)
                {
                    Target = Current + Speed * Time.deltaTime;
                }
                else
                {
                    Target = Current - Speed * Time.deltaTime;
                }
            }

            InteractionSystem.SetValue(Targ, Target.ToString());
        }
    }

    /// <summary>
    /// Numbers add to the running sum; text is written immediately. Numeric follows the last value
    /// seen, so text after numbers leaves the sum uncommitted.
    /// </summary>
    private void ChangeValue(string Targ, string Val, Action Act)
    {
        float tst;
        bool Num = float.TryParse(Val, out tst);

        if (Num == true)
        {
            Numeric = true;
            TargetValue += tst;
        }
        else
        {
            Numeric = false;
            InteractionSystem.SetValue(Targ, Val);
        }
    }

    /// <summary>
    /// One action a rule puts in force: a fixed value, a copy, a calculation or a default for a
    /// target.
    /// </summary>
    private class Action : ISharedPropertyUser, IComparable<Action>
    {
        public ActionType Act;
        public string Target;
        public string Source;
        public string Value = string.Empty;
        /// <summary>
        /// Largest change per second that this action allows its target.
        /// </summary>
        public float Speed = 1000;
        public NCalc.Expression Calc;
        public PlantRuleSimulation Parent;
        public bool RecalcNeeded = true;

        private List<SharedProperty> Properties;

        /// <summary>
        /// Sort uses this to group actions by target.
        /// </summary>
        int IComparable<Action>.CompareTo(Action other)
        {
            return Target.CompareTo(other.Target);
        }

        /// <summary>
        /// Called when a watched property changes; parameters are refreshed before the next
        /// evaluation.
        /// </summary>
        public void PropertyUpdated()
        {
            UpdateCalcDetails();
            RecalcNeeded = true;
        }

        /// <summary>
        /// Each {Object.Property} becomes a bracketed parameter with spaces and dots turned into
        /// underscores, e.g. "{Tank 1.Level} * 2" gives "[Tank_1_Level] * 2". Each property found
        /// is subscribed and seeds its parameter, named by the same underscore rule from
        /// gameObject.name and Name, which must match the bracket text.
        /// </summary>
        public void ParseCalc()
        {
            int n = 0;
            string wk = Source;

            int iStt = Source.IndexOf('{');

            while (iStt >= 0)
            {
                // The closing brace is searched from the start of the string, which lines up with
                // the brace found at iStt only while earlier braces are already replaced.
                int iStp = wk.IndexOf('}');

                if (iStp == -1)
                {
                    break;
                }

                string Prop = wk.Substring(iStt + 1, iStp - (iStt + 1));
                string rpl = "[" + Prop.Replace(" ", "_").Replace(".", "_") + "]";

                SharedProperty SP = InteractionSystem.Depend(this.Parent.gameObject, this, Prop);
                if (SP != null)
                {
                    Properties.Add(SP);
                }

                wk = wk.Substring(0, iStt) + rpl + wk.Substring(iStp + 1);

                n++;
                iStt = wk.IndexOf('{');
            }

            Calc = new NCalc.Expression(wk);

            foreach (SharedProperty SP in Properties)
            {
                string Name = (SP.gameObject.name + "." + SP.Name).Replace(" ", "_").Replace(".", "_");

                Calc.Parameters[Name] = SP.Value;
            }
        }

        /// <summary>
        /// Copies current property values into the expression parameters under the underscore names
        /// used by ParseCalc.
        /// </summary>
        private void UpdateCalcDetails()
        {
            foreach (SharedProperty SP in Properties)
            {
                string Name = (SP.gameObject.name + "." + SP.Name).Replace(" ", "_").Replace(".", "_");

                Calc.Parameters[Name] = SP.Value;
            }
        }

        /// <summary>
        /// The first activation parses and subscribes; later ones subscribe again to properties
        /// Removed let go of.
        /// </summary>
        public void Added()
        {
            if (Act == ActionType.calculation)
            {
                if (Calc == null)
                {
                    // Properties is created only here, so ParseCalc relies on Added having run
                    // first for a calculation.
                    Properties = new List<SharedProperty>();
                    ParseCalc();
                }
                else
                {
                    foreach (SharedProperty SP in Properties)
                    {
                        SP.Depend(this.Parent.gameObject, this);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes a calculation from its properties; it does nothing if the calculation was
        /// never activated.
        /// </summary>
        public void Removed()
        {
            if (Act == ActionType.calculation && Properties != null)
            {
                foreach (SharedProperty SP in Properties)
                {
                    SP.Unsubscribe(this);
                }
            }
        }

        public enum ActionType
        {
            setvalue,
            copyvalue,
            calculation,
            defaultvalue
        }
    }

    /// <summary>
    /// One rule: a condition over shared properties and the actions active while it holds.
    /// </summary>
    private class Rule : ISharedPropertyUser
    {
        public string Name;
        public string Condition;
        public NCalc.Expression CompiledCondition;
        public Action[] Actions;
        public PlantRuleSimulation Parent;

        public List<SharedProperty> Properties = new List<SharedProperty>();

        /// <summary>
        /// Refreshes every parameter and evaluates the condition; the cast throws unless it yields
        /// a boolean.
        /// </summary>
        public void PropertyUpdated()
        {
            foreach (SharedProperty SP in Properties)
            {
                string Name = (SP.gameObject.name + "." + SP.Name).Replace(" ", "_").Replace(".", "_");

                CompiledCondition.Parameters[Name] = SP.Value;
            }

            bool tst = (bool)CompiledCondition.Evaluate();
            if (tst == true)
            {
                AddActions();
            }
            else
            {
                RemoveActions();
            }
        }

        /// <summary>
        /// Removed runs for every action, active or not, and the list is sorted again.
        /// </summary>
        private void RemoveActions()
        {
            foreach (Action A in Actions)
            {
                if (Parent.ActiveActions.Contains(A))
                {
                    Parent.ActiveActions.Remove(A);
                }

                A.Removed();
            }

            Parent.ActiveActions.Sort();
        }

        /// <summary>
        /// Added runs on every true evaluation, even for actions already active; sorting keeps each
        /// target's actions together for Update.
        /// </summary>
        private void AddActions()
        {
            foreach (Action A in Actions)
            {
                if (!Parent.ActiveActions.Contains(A))
                {
                    Parent.ActiveActions.Add(A);
                }
                A.Added();
            }

            Parent.ActiveActions.Sort();
        }

        /// <summary>
        /// A rule without a condition attribute throws on InnerText, is treated as always true, and
        /// activates its actions once without subscribing to anything.
        /// </summary>
        public void Load(XmlNode N)
        {
            this.Name = N.Attributes["name"].InnerText;
            try
            {
                this.Condition = N.Attributes["condition"].InnerText;
            }
            catch
            {
                LoadActions(N);
                this.Condition = "true";
                AddActions();
                return;
            }

            ParseCondition();
            LoadActions(N);

            // Goes Through And Puts Correct Substitution Values In
            // and Adds Actions to Active Action List If Required
            PropertyUpdated();
        }

        /// <summary>
        /// Recognises set, flow, calculate and default child elements and ignores others; a missing
        /// or unparsable speed keeps 1000.
        /// </summary>
        private void LoadActions(XmlNode Nd)
        {
            List<Action> Acts = new List<global::PlantRuleSimulation.Action>();

            foreach (XmlNode N in Nd.ChildNodes)
            {
                if (N.Name == "set")
                {
                    Action A = new Action();
                    A.Act = global::PlantRuleSimulation.Action.ActionType.setvalue;
                    A.Target = N.Attributes["target"].InnerText;
                    A.Value = N.Attributes["value"].InnerText;
                    A.Parent = Parent;

                    try
                    {
                        A.Speed = float.Parse(N.Attributes["speed"].InnerText);
                    }
                    catch { ;}

                    Acts.Add(A);
                }

                if (N.Name == "flow")
                {
                    Action A = new Action();
                    A.Act = global::PlantRuleSimulation.Action.ActionType.copyvalue;
                    A.Target = N.Attributes["to"].InnerText;
                    A.Source = N.Attributes["from"].InnerText;
                    A.Parent = Parent;

                    try
                    {
                        A.Speed = float.Parse(N.Attributes["speed"].InnerText);
                    }
                    catch { ;}

                    Acts.Add(A);
                }

                if (N.Name == "calculate")
                {
                    Action A = new Action();
                    A.Act = global::PlantRuleSimulation.Action.ActionType.calculation;
                    A.Target = N.Attributes["target"].InnerText;
                    A.Source = N.Attributes["equation"].InnerText;
                    A.Parent = Parent;

                    try
                    {
                        A.Speed = float.Parse(N.Attributes["speed"].InnerText);
                    }
                    catch { ;}

                    Acts.Add(A);
                }

                if (N.Name == "default")
                {
                    Action A = new Action();
                    A.Act = global::PlantRuleSimulation.Action.ActionType.defaultvalue;
                    A.Target = N.Attributes["target"].InnerText;
                    A.Value = N.Attributes["value"].InnerText;
                    A.Parent = Parent;

                    try
                    {
                        A.Speed = float.Parse(N.Attributes["speed"].InnerText);
                    }
                    catch { ;}

                    Acts.Add(A);
                }
            }

            Actions = Acts.ToArray();
        }

        /// <summary>
        /// Same brace substitution as Action.ParseCalc, subscribing the rule itself to each
        /// property named.
        /// </summary>
        private void ParseCondition()
        {
            int n = 0;
            string wk = Condition;

            int iStt = Condition.IndexOf('{');

            while (iStt >= 0)
            {
                int iStp = wk.IndexOf('}');

                if (iStp == -1)
                {
                    break;
                }

                string Prop = wk.Substring(iStt + 1, iStp - (iStt + 1));
                string rpl = "[" + Prop.Replace(" ", "_").Replace(".", "_") + "]";

                SharedProperty SP = InteractionSystem.Depend(this.Parent.gameObject, this, Prop);
                Properties.Add(SP);

                wk = wk.Substring(0, iStt) + rpl + wk.Substring(iStp + 1);

                n++;
                iStt = wk.IndexOf('{');
            }

            CompiledCondition = new NCalc.Expression(wk);

            foreach (SharedProperty SP in Properties)
            {
                string Name = (SP.gameObject.name + "." + SP.Name).Replace(" ", "_").Replace(".", "_");

                CompiledCondition.Parameters[Name] = SP.Value;
            }
        }
    }
}
