#!/usr/bin/python3
# Writes the model and data files the plug-in opens from its Resources folder (PrisarixPath.Bin),
# in their plainest working form: small made-up parameters, no trained model.
#   traveler_labels.onnx                 traveller classification (TravelerClassificationOnnxInput/Output)
#   mode_duration.onnx, ModelHumanActivity_mode_choice.onnx
#                                        mode and duration choice (ModeDurationOnnxInput/Output)
#   dest_oc.onnx                         destination choice coefficients, read as a CSV table (DestinationModel)
#   tour_labels.onnx, activity_types.onnx
#                                        trips per time period and destination activity (PopulationClusters)
#   X64/acd3060.<seed>00000.csv          survey rows the GibbsSampler component draws from
# Run with Debian's python3-onnx:  /usr/bin/python3 make_models.py  (in this folder)
import os
import numpy as np
from onnx import TensorProto, TypeProto, helper, save_model

here = os.path.dirname(os.path.abspath(__file__))
rng = np.random.RandomState(19)


def classifier(path, inputs, scales, labels, text=None):
    """inputs: (name, elem type) columns of shape [N,1]; scales: per column; labels: class labels.
    Graph: each column cast to float (a text column through a LabelEncoder), concatenated, scaled,
    a softmax LinearClassifier, and a ZipMap of the scores, as a logistic regression exports."""
    nodes, cols = [], []
    for name, elem in inputs:
        if elem == TensorProto.STRING:
            keys, values = text
            nodes.append(helper.make_node('LabelEncoder', [name], [name + '_f'], domain='ai.onnx.ml',
                                          keys_strings=keys, values_floats=values, default_float=0.0))
        elif elem != TensorProto.FLOAT:
            nodes.append(helper.make_node('Cast', [name], [name + '_f'], to=TensorProto.FLOAT))
        cols.append(name if elem == TensorProto.FLOAT else name + '_f')
    nodes.append(helper.make_node('Concat', cols, ['features'], axis=1))
    nodes.append(helper.make_node('Scaler', ['features'], ['scaled'], domain='ai.onnx.ml',
                                  offset=[0.0] * len(scales), scale=list(scales)))
    n = len(labels)
    label_attr = {'classlabels_strings': labels} if isinstance(labels[0], str) else {'classlabels_ints': labels}
    nodes.append(helper.make_node('LinearClassifier', ['scaled'], ['output_label', 'scores'], domain='ai.onnx.ml',
                                  coefficients=list(rng.normal(0, 0.3, n * len(scales))),
                                  intercepts=list(rng.normal(0, 0.3, n)), post_transform='SOFTMAX', **label_attr))
    zip_attr = {'classlabels_strings': labels} if isinstance(labels[0], str) else {'classlabels_int64s': labels}
    nodes.append(helper.make_node('ZipMap', ['scores'], ['output_probability'], domain='ai.onnx.ml', **zip_attr))
    label_type = TensorProto.STRING if isinstance(labels[0], str) else TensorProto.INT64
    probability = helper.make_value_info('output_probability', TypeProto())  # seq(map(label, float))
    probability.type.sequence_type.elem_type.map_type.key_type = label_type
    probability.type.sequence_type.elem_type.map_type.value_type.tensor_type.elem_type = TensorProto.FLOAT
    graph = helper.make_graph(
        nodes, os.path.basename(path),
        [helper.make_tensor_value_info(name, elem, [None, 1]) for name, elem in inputs],
        [helper.make_tensor_value_info('output_label', label_type, [None]), probability])
    model = helper.make_model(graph, producer_name='make_models.py', ir_version=8,
                              opset_imports=[helper.make_opsetid('', 13), helper.make_opsetid('ai.onnx.ml', 2)])
    save_model(model, os.path.join(here, path))


# Traveller classification: raw person attributes (as the LabelCsv tables hold them) to clusters 1..8.
classifier('traveler_labels.onnx',
           [(c, TensorProto.INT64) for c in ['r_age_imp', 'educ', 'occat', 'hhsize', 'hhvehcnt', 'hhchild']],
           [1 / 40, 1 / 3, 1 / 3, 1 / 2, 1, 1], list(range(1, 9)))

# Mode and duration: classes "<mode 1-4>_<duration level 0-4>", the form of pre_mode_duration_level.
acc_names = ['JobCount_%d' % i for i in range(7)] + ['TotalPopulation', 'AreaLandSqm', 'AreaLeisureParkSqm'] + \
    ['PoiCount_' + p for p in ['Leisure', 'Shop', 'Food', 'Parking', 'Hotel', 'School']] + ['TotalPoiCount']
acc_scales = [2e-5] * 7 + [5e-6, 1e-8, 1e-7] + [5e-4] * 7  # sums over the blocks within reach: a weak pull
md_labels = ['%d_%d' % (m, d) for m in range(1, 5) for d in range(5)]
md_inputs = [('pre_mode_duration_level', TensorProto.STRING)] + \
    [(c, TensorProto.INT64) for c in ['label', 'time_period', 'season', 'tdwknd', 'origin', 'dest']] + \
    [('m%d_d%d_%s' % (m, d, a), TensorProto.FLOAT) for m in (0, 1, 3) for d in (0, 4) for a in acc_names] + \
    [(c, TensorProto.FLOAT) for c in ['temperature', 'wind_speed', 'relative_humidity', 'ghi', 'dhi', 'dni']]
md_scales = [1.0, 1 / 8, 1 / 6, 1 / 4, 1 / 2, 1 / 7, 1 / 7] + acc_scales * 6 + [1 / 30, 1 / 10, 1 / 100, 1 / 500, 1 / 500, 1 / 500]
previous = ['0_-1'] + md_labels  # "0_-1": no previous trip
for name in ['mode_duration.onnx', 'ModelHumanActivity_mode_choice.onnx']:
    classifier(name, md_inputs, md_scales, md_labels, (previous, [i / len(previous) for i in range(len(previous))]))

# Destination choice: "variable,coefficient" rows, interactions as "feature:dummy".
with open(os.path.join(here, 'dest_oc.onnx'), 'w') as f:
    f.write('variable,coefficient\n')
    for row in ['JobCount1,0.002', 'JobCount2,0.003', 'JobCount3,0.002', 'JobCount4,0.001', 'JobCount5,0.001',
                'PoiCount_Shop,0.05', 'PoiCount_Leisure,0.04', 'PoiCount_Food,0.05', 'PoiCount_School,0.03',
                'TotalPopulation,0.0005', 'AreaLandSqm,0.000001', 'PoiCount_Shop:occat_0,0.02',
                'JobCount1:r_age_imp,0.00005', 'PoiCount_Parking:mode_3,0.03']:
        f.write(row + '\n')

# GibbsSampler's survey rows, categories 0..n-1 per column; each file a different sample of one
# made-up population, around the sampler's start state (hhsize 0, age 3, educ 1, veh 1, hhchild 0, occat 4).
os.makedirs(os.path.join(here, 'X64'), exist_ok=True)
sizes = {'hhsize': 3, 'age': 4, 'educ': 2, 'veh': 2, 'hhchild': 2, 'occat': 7}
for seed in range(3):
    r = np.random.RandomState(seed)
    rows = [{'hhsize': 0, 'age': 3, 'educ': 1, 'veh': 1, 'hhchild': 0, 'occat': 4}]
    while len(rows) < 40:  # each new row differs from an earlier one in one column
        row = dict(rows[r.randint(len(rows))])
        col = list(sizes)[r.randint(len(sizes))]
        row[col] = r.randint(sizes[col])
        rows.append(row)
    with open(os.path.join(here, 'X64', 'acd3060.%d00000.csv' % seed), 'w') as f:
        f.write(','.join(sizes) + '\n')
        for row in rows:
            f.write(','.join(str(row[c]) for c in sizes) + '\n')

# Trips per time period (0..3) and destination activity (0..6), by cluster, period, season, day type,
# origin activity and the previous (or current) trip count: PopulationClusters' probability tables.
day = [(c, TensorProto.INT64) for c in ['label', 'time_period', 'season', 'tdwknd', 'origin']]
classifier('tour_labels.onnx', day + [('previous_trip_count', TensorProto.INT64)], [1 / 8, 1 / 6, 1 / 4, 1 / 2, 1 / 7, 1 / 4], list(range(4)))
classifier('activity_types.onnx', day + [('trip_count', TensorProto.INT64)], [1 / 8, 1 / 6, 1 / 4, 1 / 2, 1 / 7, 1 / 4], list(range(7)))
