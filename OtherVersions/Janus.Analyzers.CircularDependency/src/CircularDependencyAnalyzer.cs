using Cfg;
using Cfg.Impl;
using Janus.Core.Models;
using Newtonsoft.Json;
using System;
using System.IO;

namespace Janus.Analyzers.CircularDependency
{
    public partial class CircularDependencyAnalyzer
    {
        /// <summary>
        /// Only the first function in the deserialized description is analyzed; the whole method
        /// assumes functions and its basic block list are non-empty.
        /// </summary>
        public void ProcessDataWrapper(DataSerializationWrapper dataWrapper)
        {
            // Although the type is named YAML, the input is parsed as JSON by Newtonsoft.Json.
            var fgenYAML = JsonConvert.DeserializeObject<YAML>(dataWrapper.SerializedCfgData);
            Function functionObject = new Function();
            functionObject.functionname = fgenYAML.functions[0].names[0]; //Setting the function name
            functionObject.blocklabels = new string[fgenYAML.functions[0].basicblock.Length]; //Initializing blocklabels array to the size of basic blocks
            for (int k = 0; k < fgenYAML.functions[0].basicblock.Length; k++)
            {
                // Labels are one-based, so block index 0 gets "b1" and index 2 gets "b3";
                // successor targets, later blocks' too, are looked up against these labels.
                functionObject.blocklabels[k] = "b" + (k + 1);
            }
            //The outter for loop in this code is to dynamically initialize the edges array, which is a dependency of basic block objects
            for (int k = 0; k < fgenYAML.functions[0].basicblock.Length; k++)
            {
                if (functionObject.BasicBlock == null)
                {
                    functionObject.BasicBlock = new BasicBlock[fgenYAML.functions[0].basicblock.Length];
                }
                if ((fgenYAML.functions[0].basicblock[k].succs?.Length ?? 0) == 0)
                {
                    // For a basic block without successors, such as the last one, initialize the blockedges array size with length zero because no edge leaves it.
                    functionObject.BasicBlock[k] = new BasicBlock();
                    functionObject.BasicBlock[k].blockedges = new int[0];
                }
                else
                {
                    functionObject.BasicBlock[k] = new BasicBlock();
                    //The inner for loop in this code is to loop through each sucessor in a basic block and increment the count of blockedges if succ != EXIT.
                    for (int m = 0; m < fgenYAML.functions[0].basicblock[k].succs.Length; m++)
                    {
                        // The count excludes EXIT successors, which get no edge.
                        if (fgenYAML.functions[0].basicblock[k].succs[m].target != "EXIT")
                        {
                            functionObject.BasicBlock[k].numberOfSuccessors++;
                        }
                    }
                    //Initializing blockedges array to the number of successors to each basic block other than EXIT, which fill it in order.
                    functionObject.BasicBlock[k].blockedges = new int[functionObject.BasicBlock[k].numberOfSuccessors];
                    //This for loops is to assign the actual edges as present in the ACFG to the array blockedges.
                    var edgeIndex = 0;
                    for (int i = 0; i < fgenYAML.functions[0].basicblock[k].succs.Length; i++)
                    {
                        //If the succ is EXIT, we will ignore it, when checking outgoing edges.
                        if (fgenYAML.functions[0].basicblock[k].succs[i].target != "EXIT")
                        {
                            //Locate the index of the basic block whose label is the successor target.
                            var outgoingEdgeInt = functionObject.GetIndexOfCfgBlockLabel(functionObject.blocklabels, fgenYAML.functions[0].basicblock[k].succs[i].target);
                            //Assigning the successor index to the blockedges for block k.
                            functionObject.BasicBlock[k].blockedges[edgeIndex++] = outgoingEdgeInt;
                        }
                    }
                }
            }
            //Assining back edges for all the newly created edges in the caller function.
            functionObject = functionObject.setBackEdges();
            //Assigning block labels for each basic block.
            functionObject.setBlockLabelsInFunctionObject();
            //Running Tarjan algorithm on the caller function.
            StrongComponentSet output = functionObject.evaluateTarjanstrongComponents();
            //Output file path.
            string filePath = @"analysisOutput.txt";
            // This prints the number of functions in the input, not the number analyzed, which is
            // always one.
            Console.WriteLine(fgenYAML.functions.Length);
            // The report file is emptied before each run, so output from an earlier call is lost
            // before the printer writes to it.
            File.WriteAllText(filePath, string.Empty);
            //Printing the strict component set for the caller function
            Console.WriteLine("-------------------------------- Starting the processing of IL file -----------------------------------");
            strictComponentSetPrinter(output, filePath);
            Console.WriteLine("-------------------------------- Ending the processing of IL file -----------------------------------");
        }
    }
}
