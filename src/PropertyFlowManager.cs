/*
 * Spreads shared variables along flow relationships by adding copies of them to related
 * GameObjects, then keeps those copies current. Apply builds lookup tables from
 * RelationshipDetails and PropertyDisplay, adds monitoring copies, then repeats passes of FlowMap
 * over forward relationships, FlowUp over reverse ones and ProcessVMPoints until a pass adds
 * nothing. Each copy is paired with its source in a FlowRule. Where a rate variable splits into
 * several branches, a branch may instead get a virtual meter: the source value minus its metered
 * sibling branches. Update applies all these rules every second frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class PropertyFlowManager : MonoBehaviour {
    private Dictionary<GameObject,Processed> ProcessedObjects;
    /// <summary>
    /// Update applies these in list order, each copying Property's current value into Target. A
    /// copy made from an earlier copy comes later in the list, so one Update carries a value down a
    /// whole chain.
    /// </summary>
    private List<FlowRule> Rules=new List<FlowRule>();
    private List<VirtualMeterRule> VMRules=new List<VirtualMeterRule>();
    
    private InteractionSystem IS;
    /// <summary>
    /// Holds only relationships whose FlowVariables is non-null, keyed by relationship name;
    /// membership here is what makes a RelatedTo count as a flow.
    /// </summary>
    private Dictionary<string,RelDetail> FlowRels;
    /// <summary>
    /// Rate for PropertyDisplay analogues styled flow, and Averaged for other analogues and for any
    /// property name FlowMap meets without an entry.
    /// </summary>
    private Dictionary<string,FlowMode> VarModes;
    /// <summary>
    /// Set whenever a copy or virtual meter is created; Apply keeps running passes while it is
    /// true.
    /// </summary>
    private bool ChangesApplied;
    
    private class Processed {
        public List<string> Tried=new List<string>();
    }
    
    private class FlowRule {
        public SharedVariable Property;
        public SharedVariable Target;
        /// <summary>
        /// Transient rules come from Flow and are the only ones Reset removes.
        /// </summary>
        public bool Transient;
        public FlowRule(SharedVariable A, SharedVariable B) {
            Property=A;
            Target=B;
        }
    }
    
    /// <summary>
    /// Update sets Target to Comparison minus the sum of Contributors, floored at 0.
    /// </summary>
    private class VirtualMeterRule {
        public SharedVariable Target;
        public SharedVariable Comparison;
        public SharedVariable[] Contributors;
    }
    
    private enum FlowMode {
        Averaged,
        Rate
    }
    
    /// <summary>
    /// Returns false for any property that is the Target of a rule, transient ones included, so
    /// only properties not fed by a copy rule count as primary.
    /// </summary>
    public bool IsPrimary(SharedProperty Prop) {
        foreach (FlowRule FR in Rules) {
            if (FR.Target==Prop) {
                return false;
            }
        }
        return true;
    }
    
    /// <summary>
    /// The tables are rebuilt on each call, but Rules, VMRules and the copies already added stay,
    /// so a second call adds only what is still missing.
    /// </summary>
    public void Apply() {
        int count=0;
        VarModes=new Dictionary<string,FlowMode>();
        VMPoints=new List<VMPoint>();
        IS=DataCore.GetCore().GetComponent<InteractionSystem>();
        FlowRels=new Dictionary<string,RelDetail>();
        ProcessedObjects=new Dictionary<GameObject,Processed>();
        RelationshipDetails Rels=DataCore.GetCore().GetComponent<RelationshipDetails>();
        foreach (RelDetail RD in Rels.Relationships) {
            if (RD.FlowVariables!=null) {
                // Dictionary.Add throws if two flow relationships share a name; the same holds for
                // duplicate analogue names below.
                FlowRels.Add(RD.Name,RD);
            }
        }
        PropertyDisplay PDisp=DataCore.GetCore().GetComponent<PropertyDisplay>();
        if (PDisp==null) {
            // The component is created if missing, so the analogue loop below always has a
            // component to read.
            PDisp=DataCore.GetCore().AddComponent<PropertyDisplay>();
        }
        foreach (PropertyDisplay.Analogue A in PDisp.Analogues) {
            switch (A.Style) {
            case PropertyDisplay.Analogue.AStyle.flow:
                VarModes.Add(A.Name,FlowMode.Rate);
                break;
            default:
                VarModes.Add(A.Name,FlowMode.Averaged);
                break;
            }
        }
        ApplyMonitoring();
        Debug.LogWarning("Property Flow Manager: Applying Flow Rules...");
        // Forces the first pass whatever ApplyMonitoring reported.
        ChangesApplied=true;
        while (ChangesApplied) {
            ChangesApplied=false;
            runcount++;
            Debug.Log("Running Flow Application Cycle - Start @ "+count);
            VMPoints.Clear();
            int Current=IS.Properties.Count;
            count=0;
            // Count is read on every iteration, so copies that ApplyFlow appends during this pass
            // are mapped in the same pass, carrying a variable several hops at once.
            for (int i=count;i<IS.Properties.Count;i++) {
                FlowMap(IS.Properties[i]);
            }
            // FlowUp runs after FlowMap over the same list, so every name already has a VarModes
            // entry when FlowUp indexes it.
            for (int i=count;i<IS.Properties.Count;i++) {
                FlowUp(IS.Properties[i]);
            }
            count=Current;
            ProcessVMPoints();
        }
    }
    
    /// <summary>
    /// For each SharedVariable on an object with a forward Monitors relationship, copies the
    /// variable onto the monitored object. This happens only if that object takes part in a flow
    /// relationship listing the variable by name and has no SharedVariable of that name yet. Each
    /// copy gets a FlowRule and is appended to IS.Properties, so the outer loop examines it too.
    /// </summary>
    public void ApplyMonitoring() {
        for (int N=0;N<IS.Properties.Count;N++) {
            //Find properties that monitor others
            SharedVariable SP=null;
            try {
                // Properties that are not SharedVariables fail this cast and are skipped.
                SP=(SharedVariable)IS.Properties[N];
            } catch {
                continue;
            }
            RelatedTo[] Rels=IS.Properties[N].GetComponents<RelatedTo>();
            foreach (RelatedTo R in Rels) {
                if (R.Relationship!="Monitors") {
                    continue;
                }
                if (R.Forwards) {
                    //See if the other is in a flow - should take place for all the monitored ones
                    bool PerformMonitoring=false;
                    RelatedTo[] Rels2=R.Target.GetComponents<RelatedTo>();
                    // Any RelatedTo on the monitored object counts here, in either direction, but
                    // only an exact name listed in FlowVariables matches, not "*".
                    foreach (RelatedTo R2 in Rels2) {
                        if (FlowRels.ContainsKey(R2.Relationship)) {
                            foreach (string S in FlowRels[R2.Relationship].FlowVariables) {
                                if (S==SP.Name) {
                                    PerformMonitoring=true;
                                    break;
                                }
                            }
                            if (PerformMonitoring) {
                                break;
                            }
                        }
                    }
                    if (PerformMonitoring) {
                        //We have to do this, check we have not yet already done so
                        SharedVariable[] SVs=R.Target.GetComponents<SharedVariable>();
                        foreach (SharedVariable SV in SVs) {
                            if (SV.Name==SP.Name) {
                                PerformMonitoring=false;
                                break;
                            }
                        }
                    }
                    if (PerformMonitoring) {
                        //Carry out the monitoring
                        SharedVariable SV2=R.Target.AddComponent<SharedVariable>();
                        SV2.Maximum=SP.Maximum;
                        SV2.Minimum=SP.Minimum;
                        SV2.Format=SP.Format;
                        SV2.Value=SP.Value;
                        SV2.Name=SP.Name;
                        IS.Properties.Add(SV2);
                        //Create flow rule to keep this up to date
                        Rules.Add(new FlowRule(SP,SV2));
                        //Set rule applied, will flow through next cycle of flow rule applications
                        ChangesApplied=true;
                    }
                }
            }
        }
    }
    
    public void Flow(SharedProperty Origin, SharedProperty Destination) {
        //Creates a transient rule, just for this cycle
        FlowRule FR=new FlowRule((SharedVariable)Origin,(SharedVariable)Destination);
        FR.Transient=true;
        Rules.Add(FR);
    }
    
    public void Reset() {
        //Just removes any flags or flows that have been inserted
        for (int v=Rules.Count-1;v>=0;v--) {
            if (Rules[v].Transient) {
                Rules.RemoveAt(v);
            }
        }
    }
    
    /// <summary>
    /// Copies P onto the targets of its forward flow relationships, skipping any target whose
    /// NonReturnPoint lists that relationship. A rate variable named by more than one such
    /// relationship is not copied; each of those targets is instead recorded as a VMPoint for
    /// ProcessVMPoints.
    /// </summary>
    private void FlowMap(SharedProperty P) {
        bool HasMapped=false;
        RelatedTo[] Rels=P.GetComponents<RelatedTo>();
        if (!VarModes.ContainsKey(P.Name)) {
            VarModes.Add(P.Name,FlowMode.Averaged);
        }
        if (VarModes[P.Name]==FlowMode.Rate) {
            //Rate mode flow variables can be shared by multiple flow relationships
            int FlowIntegrators=0;
            foreach (RelatedTo R in Rels) {
                if (R.Forwards && FlowRels.ContainsKey(R.Relationship)) {
                    RelDetail RD=FlowRels[R.Relationship];
                    SharedProperty[] Parents=R.Target.GetComponents<SharedProperty>();
                    bool IsNonReturn=false;
                    NonReturnPoint NRP=R.Target.GetComponent<NonReturnPoint>();
                    if (NRP!=null) {
                        for (int i=0;i<NRP.Relationships.Length;i++) {
                            if (NRP.Relationships[i]==R.Relationship) {
                                IsNonReturn=true;
                                break;
                            }
                        }
                    }
                    if (IsNonReturn) {
                        continue;
                    }
                    for (int i=0;i<RD.FlowVariables.Length;i++) {
                        if (RD.FlowVariables[i]==P.Name) {
                            FlowIntegrators+=1;
                        }
                    }
                }
            }
            if (FlowIntegrators>1) {
                //If here, this property is an element in a rate flowing, multiple upstream sources
                foreach (RelatedTo R in Rels) {
                    if (R.Forwards && FlowRels.ContainsKey(R.Relationship)) {
                        RelDetail RD=FlowRels[R.Relationship];
                        for (int i=0;i<RD.FlowVariables.Length;i++) {
                            if (RD.FlowVariables[i]==P.Name) {
                                bool IsNonReturn=false;
                                NonReturnPoint NRP=R.Target.GetComponent<NonReturnPoint>();
                                if (NRP!=null) {
                                    for (int j=0;j<NRP.Relationships.Length;j++) {
                                        if (NRP.Relationships[j]==R.Relationship) {
                                            IsNonReturn=true;
                                            break;
                                        }
                                    }
                                }
                                if (IsNonReturn) {
                                    continue;
                                }
                                // The point pairs the split variable with one branch target;
                                // ProcessVMPoints decides later whether that target gets a meter.
                                VMPoints.Add(new VMPoint(P,R.Target));
                            }
                        }
                    }
                }
                return;
            }
        }
        foreach (RelatedTo R in Rels) {
            if (R.Forwards && FlowRels.ContainsKey(R.Relationship)) {
                RelDetail RD=FlowRels[R.Relationship];
                //Rule, if "*" is present, the flow to include everything - so we wildcard flow everything
                for (int i=0;i<RD.FlowVariables.Length;i++) {
                    // If a relationship lists both "*" and P's name, ApplyFlow is called twice for
                    // the same target, and the second call returns at its name check.
                    if (RD.FlowVariables[i]=="*" || RD.FlowVariables[i]==P.Name) {
                        bool IsNonReturn=false;
                        NonReturnPoint NRP=R.Target.GetComponent<NonReturnPoint>();
                        if (NRP!=null) {
                            for (int j=0;j<NRP.Relationships.Length;j++) {
                                if (NRP.Relationships[j]==R.Relationship) {
                                    IsNonReturn=true;
                                    break;
                                }
                            }
                        }
                        if (IsNonReturn) {
                            continue;
                        }
                        ApplyFlow(P,R.Target);
                        HasMapped=true;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Mirrors FlowMap over reverse relationships, without the wildcard; a rate variable with more
    /// than one such relationship gets no upward copy at all.
    /// </summary>
    private void FlowUp(SharedProperty P) {
        bool HasMapped=false;
        RelatedTo[] Rels=P.GetComponents<RelatedTo>();
        if (VarModes[P.Name]==FlowMode.Rate) {
            //Rate mode flow variables can be shared by multiple flow relationships
            int FlowIntegrators=0;
            foreach (RelatedTo R in Rels) {
                if (!R.Forwards && FlowRels.ContainsKey(R.Relationship)) {
                    RelDetail RD=FlowRels[R.Relationship];
                    SharedProperty[] Parents=R.Target.GetComponents<SharedProperty>();
                    bool IsNonReturn=false;
                    NonReturnPoint NRP=R.Target.GetComponent<NonReturnPoint>();
                    if (NRP!=null) {
                        for (int i=0;i<NRP.Relationships.Length;i++) {
                            if (NRP.Relationships[i]==R.Relationship) {
                                IsNonReturn=true;
                                break;
                            }
                        }
                    }
                    if (IsNonReturn) {
                        continue;
                    }
                    for (int i=0;i<RD.FlowVariables.Length;i++) {
                        if (RD.FlowVariables[i]==P.Name) {
                            FlowIntegrators+=1;
                        }
                    }
                }
            }
            if (FlowIntegrators>1) {
                //If here, this property is an element in a rate flowing, multiple upstream sources
                foreach (RelatedTo R in Rels) {
                    if (!R.Forwards && FlowRels.ContainsKey(R.Relationship)) {
                        RelDetail RD=FlowRels[R.Relationship];
                        for (int i=0;i<RD.FlowVariables.Length;i++) {
                            if (RD.FlowVariables[i]==P.Name) {
                                //Only for processing, we have to leave USPs out at upflow, NOT down this time!
                            }
                        }
                    }
                }
                return;
            }
        }
        foreach (RelatedTo R in Rels) {
            if (!R.Forwards && FlowRels.ContainsKey(R.Relationship)) {
                RelDetail RD=FlowRels[R.Relationship];
                //No wildcard for the upward flow
                for (int i=0;i<RD.FlowVariables.Length;i++) {
                    if (RD.FlowVariables[i]==P.Name) {
                        bool IsNonReturn=false;
                        NonReturnPoint NRP=R.Target.GetComponent<NonReturnPoint>();
                        if (NRP!=null) {
                            for (int j=0;j<NRP.Relationships.Length;j++) {
                                if (NRP.Relationships[j]==R.Relationship) {
                                    IsNonReturn=true;
                                    break;
                                }
                            }
                        }
                        if (IsNonReturn) {
                            continue;
                        }
                        ApplyFlow(P,R.Target);
                        HasMapped=true;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Adds a SharedVariable copy of Flowing to Target, registers it in IS.Properties and creates
    /// the rule that keeps it updated. Flowing is cast to SharedVariable, so it must be one.
    /// </summary>
    private void ApplyFlow(SharedProperty Flowing, GameObject Target) {
        SharedProperty[] SPs=Target.GetComponents<SharedProperty>();
        foreach (SharedProperty SP in SPs) {
            //Check that we are not trying to create a flow from a recently added, untested source, which may be a loop
            if (SP.Name==Flowing.Name) {
                // Any same-named property stops the copy, which also ends cycles: a variable that
                // comes back round to an object it already reached is not copied again.
                return;
            }
        }
        //Create a shared variable on the target object
        SharedVariable NewFlowComponent=Target.AddComponent<SharedVariable>();
        SharedVariable FlowingSV=(SharedVariable)Flowing;
        NewFlowComponent.Maximum=FlowingSV.Maximum;
        NewFlowComponent.Minimum=FlowingSV.Minimum;
        NewFlowComponent.Format=FlowingSV.Format;
        NewFlowComponent.Value=FlowingSV.Value;
        NewFlowComponent.Name=FlowingSV.Name;
        // Appending to IS.Properties is what lets the running Apply pass map this copy in turn.
        IS.Properties.Add(NewFlowComponent);
        Rules.Add(new FlowRule(FlowingSV,NewFlowComponent));
        ChangesApplied=true;
        return;
        
    }
    
    int runcount=0;
    
    private List<VMPoint> VMPoints;
    
    private class VMPoint {
        public SharedProperty Prop;
        public GameObject Ob;
        public VMPoint(SharedProperty P, GameObject O) {
            Prop=P;
            Ob=O;
        }
    }
    
    /// <summary>
    /// Returns true when P.Ob can get a virtual meter. It goes back from P.Ob along a reverse flow
    /// relationship to the split object, collects that object's other forward branches carrying the
    /// variable, and follows each branch until it reaches an object already holding the variable.
    /// Those holders become contributors. For example, a split value of 10 with sibling branches
    /// metering 3 and 4 gives P.Ob a meter of 3.
    /// </summary>
    private bool ValidVMPoint(VMPoint P) {
        RelatedTo[] Rels=P.Ob.GetComponents<RelatedTo>();
        SharedProperty[] Owns=P.Ob.GetComponents<SharedProperty>();
        //See if this object ALREADY has the property
        foreach (SharedProperty SP in Owns) {
            // An object that already holds the variable needs no meter.
            if (SP.Name==P.Prop.Name) {
                return false;
            }
        }
        GameObject Flows=null;
        //First find the flow that involves this object - should ONLY ever be 1!
        foreach (RelatedTo R in Rels) {
            if (!R.Forwards && FlowRels.ContainsKey(R.Relationship)) {
                RelDetail RD=FlowRels[R.Relationship];
                for (int i=0;i<RD.FlowVariables.Length;i++) {
                    if (RD.FlowVariables[i]==P.Prop.Name) {
                        Flows=R.Target;
                        break;
                    }
                }
            }
        }
        if (Flows==null) {
            return false;
        }
        List<GameObject> ToCount=new List<GameObject>();
        //Rules match, create a list of upstreams to trace
        Rels=Flows.GetComponents<RelatedTo>();
        foreach (RelatedTo R in Rels) {
            if (R.Forwards && FlowRels.ContainsKey(R.Relationship)) {
                RelDetail RD=FlowRels[R.Relationship];
                for (int i=0;i<RD.FlowVariables.Length;i++) {
                    if (RD.FlowVariables[i]==P.Prop.Name) {
                        //Target found, dont waste time going back the way we came
                        if (R.Target==P.Ob) {
                            continue;
                        }
                        ToCount.Add(R.Target);
                    }
                }
            }
        }
        //Flow and targets identified, caarry out recursive flow seek
        List<SharedProperty> USPs=new List<SharedProperty>();
        // ToCount is empty when the upstream object has no other outgoing branch carrying the
        // variable, and then there is nothing to derive from.
        if (ToCount.Count==0) {
            return false;
        }
        // ToCount works as a queue: the head is examined, and it either yields a contributor or
        // has its own forward branches appended before it is removed.
        GameObject Cur=ToCount[0];
        while (Cur!=null) {
            SharedProperty[] Props=Cur.GetComponents<SharedProperty>();
            for (int i=0;i<Props.Length;i++) {
                if (Props[i].Name==P.Prop.Name) {
                    //Only pay attention if the properties match
                    USPs.Add(Props[i]);
                    Cur=null;
                    break;
                }
            }
            if (Cur==null) {
                //This is the termination point for a branch, whether where it was found or not
                ToCount.RemoveAt(0);
                if (ToCount.Count>0) {
                    Cur=ToCount[0];
                }
            } else {
                //Grab the next in line to follow
                bool Added=false;
                Rels=Cur.GetComponents<RelatedTo>();
                foreach (RelatedTo R in Rels) {
                    if (R.Forwards && FlowRels.ContainsKey(R.Relationship)) {
                        RelDetail RD=FlowRels[R.Relationship];
                        for (int i=0;i<RD.FlowVariables.Length;i++) {
                            if (RD.FlowVariables[i]==P.Prop.Name) {
                                //Target found, dont waste time going back the way we came
                                if (R.Target==P.Ob) {
                                    continue;
                                }
                                ToCount.Add(R.Target);
                                Added=true;
                            }
                        }
                    }
                }
                // One branch that ends without reaching a holder invalidates the whole point, so
                // no meter is built from only some of the siblings.
                if (Added==false) {
                    //The upstreams didnt end in a point - THAT is bad...
                    return false;
                }
                ToCount.RemoveAt(0);
                Cur=null;
                if (ToCount.Count>0) {
                   Cur=ToCount[0];
                }
            }
        }
        //add the tag
        Tagged T=P.Ob.GetComponent<Tagged>();
        if (T==null) {
            T=P.Ob.AddComponent<Tagged>();
        }
        if (T.Tags==null) {
            T.Tags=new string[1];
            T.Tags[0]="Virtual Meter";
        } else {
            bool Tagged=false;
            foreach (string S in T.Tags) {
                if (S=="Virtual Meter") {
                    Tagged=true;
                    break;
                }
            }
            if (!Tagged) {
                string[] Holder=new string[T.Tags.Length+1];
                for (int i=0;i<T.Tags.Length;i++) {
                    Holder[i]=T.Tags[i];
                }
                Holder[T.Tags.Length]="Virtual Meter";
                T.Tags=Holder;
            }
        }
        //ready to create VM property, since we are validated
        ChangesApplied=true;
        bool AlreadyDone=false;
        SharedProperty[] Existing=P.Ob.GetComponents<SharedProperty>();
        foreach (SharedProperty Prop in Existing) {
            if (Prop.Name==P.Prop.Name) {
                AlreadyDone=true;
                break;
            }
        }
        if (AlreadyDone) {
            return true;
        }
        //Create a shared variable on the target object
        SharedVariable NewFlowComponent=P.Ob.AddComponent<SharedVariable>();
        SharedVariable FlowingSV=(SharedVariable)P.Prop;
        NewFlowComponent.Maximum=FlowingSV.Maximum;
        NewFlowComponent.Minimum=FlowingSV.Minimum;
        NewFlowComponent.Format=FlowingSV.Format;
        NewFlowComponent.Value=FlowingSV.Value;
        NewFlowComponent.Name=FlowingSV.Name;
        IS.Properties.Add(NewFlowComponent);
        VirtualMeterRule VMR=new VirtualMeterRule();
        VMR.Target=NewFlowComponent;
        VMR.Comparison=(SharedVariable)P.Prop;
        // Contributors are stored in the order their branches were resolved; only their sum is
        // used.
        VMR.Contributors=new SharedVariable[USPs.Count];
        for (int i=0;i<USPs.Count;i++) {
            VMR.Contributors[i]=(SharedVariable)USPs[i];
        }
        VMRules.Add(VMR);
        return true;
    }
    
    /// <summary>
    /// Validates this pass's VMPoints repeatedly until none succeeds. Each round checks only points
    /// added since the previous round, which FlowMap adds while mapping the new meters. A point
    /// that fails is not retried in this call, but VMPoints is rebuilt on the next pass.
    /// </summary>
    private void ProcessVMPoints() {
        //Run through again to catch VM Points with open upstreams
        int Current=IS.Properties.Count;
        int Count=0;
        Debug.LogWarning("Processing "+VMPoints.Count+" Possible VM Points...");
        bool SomeFound=true;
        while (SomeFound) {
            //Repeat until no more found - the associated delay that creates will mean some flows, etc do not get immediate updates
            SomeFound=false;
            for (int i=Count;i<VMPoints.Count;i++) {
                if (ValidVMPoint(VMPoints[i])) {
                    SomeFound=true;
                }
            }
            Count=VMPoints.Count;
            if (SomeFound) {
                //Need to run the flow forward into these new properties
                for (int i=Current;i<IS.Properties.Count;i++) {
                    FlowMap(IS.Properties[i]);
                }
            }
        }
    }
    
    //Maintains the flow variables
    void Start() {
        // The rules are first applied on the second Update after Start.
        FramesToCopy=2;
    }
    
    int FramesToCopy=2;
    
    void Update () {
        // Counts down from 2, so the rules run on every second frame.
        FramesToCopy--;
        if (FramesToCopy<=0) {
            foreach (FlowRule FR in Rules) {
                FR.Target.Set(FR.Property.Value,true);
            }
            foreach (VirtualMeterRule VR in VMRules) {
                bool Err=false;
                float Tot=0;
                foreach (SharedVariable I in VR.Contributors) {
                    // An empty, "^" or unparsable contributor makes the target "^" instead of a
                    // number.
                    if (I.Value==string.Empty || I.Value=="^") {
                        Err=true;
                        break;
                    }
                    try {
                        Tot+=float.Parse(I.Value);
                    } catch {
                        Err=true;
                        break;
                    }
                    
                }
                if (Err) {
                    VR.Target.Set("^",true);
                    continue;
                }
                // Like the contributors, an unparsable comparison value makes the result "^".
                float Result;
                if (!float.TryParse(VR.Comparison.Value,out Result)) {
                    VR.Target.Set("^",true);
                    continue;
                }
                // For example, a comparison of 10 with contributors 3 and 4 gives 3, while
                // contributors 6 and 7 would give -3, floored to 0.
                Result-=Tot;
                if (Result<0) {
                    Result=0;
                }
                VR.Target.Set(Result.ToString(),true);
            }
            FramesToCopy=2;
        }
    }
}
