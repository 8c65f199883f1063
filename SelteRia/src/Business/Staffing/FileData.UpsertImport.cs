/*
 * Copies class-group constraints and subject semesterisation settings from the import file
 * (options.FileId) into the target file (fileId), and returns per-category counts of what was
 * inserted or updated. Both files are loaded in full, and records are paired by class code,
 * subject code, or the split value. Constraints are matched, rebuilt in memory, and saved in two
 * batches (updates, then inserts). Subjects are then matched and saved.
 */
using SelteRia.Model.Staffing;

namespace SelteRia.Business.Staffing
{
    public partial class FileData
    {
        /// <summary>
        /// schoolId is only passed on to the subject save. requestorId goes to every data call.
        /// </summary>
        public static async Task<ST_ImportLog> UpsertImport(int schoolId, int fileId, ST_ImportOptions options, int requestorId)
        {
            var importLog = new ST_ImportLog();
            // The Subjects entry is always logged, with zero counts, and only gets an UpdateCount
            // when semesterisation is imported. It is found again by its name further down.
            importLog.UpsertCounts.Add(new UpsertCount() { Name = "Subjects", InsertCount = 0, UpdateCount = 0 });

            // A null value marks a constraint type as switched off. A non-null entry both enables
            // the type and collects its counts. AllClassConstraints enables all four types.
            var upsertCounts = new Dictionary<ST_Constraint.ConstriantType, UpsertCount?>()
            {
                { ST_Constraint.ConstriantType.ClassGroupComposite, options.AllClassConstraints || options.ImportCCGs ? new UpsertCount() { Name = "Composite Class Groups" } : null },
                { ST_Constraint.ConstriantType.ClassGroupConcurrent, options.AllClassConstraints || options.ImportBCGs ? new UpsertCount() { Name = "Blocked Class Groups" } : null },
                { ST_Constraint.ConstriantType.ClassGroupSameTeacher, options.AllClassConstraints || options.ImportSTCGs ? new UpsertCount() { Name = "Same Teacher Class Groups" } : null },
                { ST_Constraint.ConstriantType.ClassGroupSplit, options.AllClassConstraints || options.ImportSCGs ? new UpsertCount() { Name = "Split Classes" } : null }
            };

            // Nothing is loaded for constraints unless at least one type is enabled.
            if (upsertCounts.Values.Any(x => x != null))
            {
                //Constraints
                var impConstraints = await ConstraintData.GetST_Constraint_List((int)options.FileId, true, requestorId);
                var constraints = await ConstraintData.GetST_Constraint_List(fileId, true, requestorId);
                //Classes
                var impClasses = await ClassData.GetST_Class_List((int)options.FileId, true, requestorId);
                var classes = await ClassData.GetST_Class_List(fileId, true, requestorId);

                var impSplits = impConstraints.Where(x => x.Type == ST_Constraint.ConstriantType.ClassGroupSplit);
                var splits = constraints.Where(x => x.Type == ST_Constraint.ConstriantType.ClassGroupSplit);
                var newConstraints = new List<ST_Constraint>();
                var updConstraints = new List<ST_Constraint>();

                // OrderBy puts false before true, so split constraints are handled before all
                // other types. Any existing split constraint in the target then already holds its
                // rebuilt split list when later class constraints look it up through splits.
                foreach (var impConstraint in impConstraints.OrderBy(x => x.Type != ST_Constraint.ConstriantType.ClassGroupSplit))
                {
                    // Imported constraints of any type outside the four keys are skipped, as are
                    // those of disabled types.
                    if (!upsertCounts.ContainsKey(impConstraint.Type) || upsertCounts[impConstraint.Type] == null)
                        continue;

                    // A constraint not yet matched in this pass matches on type, minimum and maximum. A split constraint must
                    // also share the split value of the first imported split, and First throws if
                    // the imported split constraint has none.
                    var constraint = constraints.FirstOrDefault(x =>
                        !updConstraints.Contains(x) &&
                        x.Type == impConstraint.Type &&
                        x.Minimum == impConstraint.Minimum &&
                        x.Maximum == impConstraint.Maximum &&
                        (x.Type != ST_Constraint.ConstriantType.ClassGroupSplit ||
                            x.Splits.Any(y => y.Split == impConstraint.Splits.First().Split)));
                    // With no match, a new constraint is created and counted as an insert. Its
                    // name is copied only here, so a matched constraint keeps its own name.
                    if (constraint == null)
                    {
                        constraint = ConstraintData.GetNewST_Constraint("", requestorId);
                        constraint.Type = impConstraint.Type;
                        constraint.FileID = fileId;
                        constraint.Name = impConstraint.Name;
                        newConstraints.Add(constraint);
                        upsertCounts[impConstraint.Type]!.InsertCount++;
                    }
                    else
                    {
                        updConstraints.Add(constraint);
                        upsertCounts[impConstraint.Type]!.UpdateCount++;
                    }
                    constraint.Minimum = impConstraint.Minimum;
                    constraint.Maximum = impConstraint.Maximum;
                    // A split constraint is tied to a subject class, and its split values are
                    // copied. Other types list member classes.
                    if (impConstraint.Type == ST_Constraint.ConstriantType.ClassGroupSplit)
                    {
                        constraint.Splits.Clear();
                        // Classes are paired across files by Code. First throws if the imported
                        // class is absent.
                        var impSplitClass = impClasses.First(x => x.ID == impConstraint.SubjectClassID);
                        var splitClass = classes.FirstOrDefault(x => x.Code == impSplitClass.Code);
                        if (splitClass != null)
                        {
                            constraint.SubjectClassID = splitClass.ID;
                            foreach (var impSplit in impConstraint.Splits)
                            {
                                var newSplit = ConstraintData.GetNewST_ConstraintSplit(impSplit.Split, requestorId);
                                constraint.Splits.Add(newSplit);
                            }
                        }
                        else
                        {
                            // The counted item is undone when the class has no counterpart. ID 0
                            // is taken as the constraint just appended to newConstraints,
                            // otherwise as the one just appended to updConstraints. Its splits
                            // stay cleared in memory but it is not saved.
                            if (constraint.ID == 0)
                            {
                                newConstraints.RemoveAt(newConstraints.Count - 1);
                                upsertCounts[impConstraint.Type]!.InsertCount--;
                            }
                            else
                            {
                                updConstraints.RemoveAt(updConstraints.Count - 1);
                                upsertCounts[impConstraint.Type]!.UpdateCount--;
                            }
                        }
                    }
                    else
                    {
                        // The class list is rebuilt from scratch. Imported classes whose code has
                        // no counterpart in the target are silently dropped.
                        constraint.Classes.Clear();
                        foreach (var impConClass in impConstraint.Classes)
                        {
                            string classCode = impClasses.First(x => x.ID == impConClass.ClassID).Code;
                            var tgtClass = classes.FirstOrDefault(x => x.Code == classCode);
                            if (tgtClass == null)
                                continue;
                            int? classSplitLinkId = null;
                            if (impConClass.SplitID != null)
                            {
                                // A split-linked class is remapped by split value. For example,
                                // imported split LinkID 7 with Split 2 becomes the target split
                                // constraint's split with Split 2 for the same class. If that
                                // split is missing, the class is dropped. First throws when the
                                // imported split constraint or link is absent.
                                var impClassSplit = impSplits.First(x => x.SubjectClassID == impConClass.ClassID).Splits.First(x => x.LinkID == impConClass.SplitID);
                                var classSplit = splits.FirstOrDefault(x => x.SubjectClassID == tgtClass.ID)?.Splits.FirstOrDefault(x => x.Split == impClassSplit.Split);
                                if (classSplit == null)
                                    continue;
                                classSplitLinkId = classSplit.LinkID;
                            }
                            var newConClass = ConstraintData.GetNewST_ConstraintClass(classCode, requestorId);
                            newConClass.ClassID = tgtClass.ID;
                            newConClass.SplitID = classSplitLinkId;
                            constraint.Classes.Add(newConClass);
                        }
                    }
                }
                // Updates are saved before inserts, and both return values are discarded.
                _ = await ConstraintData.UpdateST_Constraints(updConstraints, requestorId);
                _ = await ConstraintData.AddST_Constraints(newConstraints, fileId, requestorId);
            }
            // Only enabled constraint types appear in the log. The null-forgiving operator only
            // silences the nullable warning.
            importLog.UpsertCounts.AddRange(upsertCounts.Values.Where(x => x != null)!);

            if (options.ImportSemesterisation)
            {
                var impSubjects = await SubjectData.GetST_Subject_List((int)options.FileId, true, requestorId);
                var subjects = await SubjectData.GetST_Subject_List(fileId, true, requestorId);

                var updSubjects = new List<ST_Subject>();
                foreach (var impSubject in impSubjects)
                {
                    // Subjects are paired by Code. Imported subjects without a counterpart are
                    // ignored, and no new subjects are created.
                    var subject = subjects.FirstOrDefault(x => x.Code == impSubject.Code);
                    if (subject == null)
                        continue;
                    // Only these three fields are copied onto the existing subject.
                    subject.NoOfSubgrids = impSubject.NoOfSubgrids;
                    subject.Balance1 = impSubject.Balance1;
                    subject.Balance2 = impSubject.Balance2;
                    updSubjects.Add(subject);
                }

                _ = await SubjectData.UpdateST_Subjects(schoolId, updSubjects, requestorId, false);

                // UpdateCount is the number of matched subjects, whether or not their values
                // changed.
                importLog.UpsertCounts.Where(x => x.Name == "Subjects").ToList().ForEach(x =>
                {
                    x.UpdateCount = updSubjects.Count;
                });
            }

            return importLog;
        }
    }
}
