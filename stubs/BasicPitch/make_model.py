# Stand-in for the note-finding network the client embeds as IxbeLia.Assets.BasicPitch.onnx (the
# trained weights are not in the tree). It writes a small ONNX model with the same interface:
# input "serving_default_input_2:0" [n, 43844, 1] (mono audio at 22050 Hz), outputs
# "StatefulPartitionedCall:1" (note activations) and "StatefulPartitionedCall:2" (onset
# activations), each [n, 172, 88] for the 88 piano keys from MIDI 21, one frame per 256 samples.
# It hears notes by plain spectral analysis, with no learned weights: a short-time Fourier
# transform (2048-sample Hann window), each key read at the bin of its pitch, scaled by the
# window's loudest bin; an onset is a rise over the frame before. Everything is computed inside
# the graph, so the file is small.
#
# Run with Debian's python3-onnx:  python3 stubs/BasicPitch/make_model.py 001_IxbeLia/Assets/BasicPitch.onnx
import sys
import numpy as np
import onnx
from onnx import TensorProto, helper, numpy_helper

RATE, WINDOW, HOP, SAMPLES, KEYS, LOWEST = 22050, 2048, 256, 43844, 88, 21

bins = [round(440.0 * 2 ** ((LOWEST + k - 69) / 12.0) * WINDOW / RATE) for k in range(KEYS)]

def const(name, values, dtype):
    return numpy_helper.from_array(np.array(values, dtype=dtype), name)

nodes = [
    # Half a window of silence on both sides, so frame t is centred on sample t * 256.
    helper.make_node("Pad", ["serving_default_input_2:0", "pads"], ["padded"], mode="constant"),
    helper.make_node("HannWindow", ["window_length"], ["window"], periodic=1),
    helper.make_node("STFT", ["padded", "hop", "window"], ["spectrum"], onesided=1),
    helper.make_node("Mul", ["spectrum", "spectrum"], ["power2"]),
    helper.make_node("ReduceSum", ["power2", "last_axis"], ["power"], keepdims=0),
    helper.make_node("Sqrt", ["power"], ["magnitude"]),
    helper.make_node("Gather", ["magnitude", "key_bins"], ["keys"], axis=2),
    helper.make_node("ReduceMax", ["magnitude"], ["loudest"], axes=[1, 2], keepdims=1),
    helper.make_node("Add", ["loudest", "tiny"], ["scale"]),
    helper.make_node("Div", ["keys", "scale"], ["StatefulPartitionedCall:1"]),
    # The frame before each frame (silence before the first), and the rise from it.
    helper.make_node("Pad", ["StatefulPartitionedCall:1", "time_pads"], ["delayed_long"], mode="constant"),
    helper.make_node("Slice", ["delayed_long", "starts", "ends", "time_axis"], ["delayed"]),
    helper.make_node("Sub", ["StatefulPartitionedCall:1", "delayed"], ["change"]),
    helper.make_node("Relu", ["change"], ["rise"]),
    helper.make_node("Mul", ["rise", "onset_gain"], ["onset_loud"]),
    helper.make_node("Min", ["onset_loud", "one"], ["StatefulPartitionedCall:2"]),
]
initializers = [
    const("pads", [0, WINDOW // 2, 0, 0, WINDOW // 2, 0], np.int64),
    const("window_length", WINDOW, np.int64),
    const("hop", HOP, np.int64),
    const("last_axis", [3], np.int64),
    const("key_bins", bins, np.int64),
    const("tiny", 1e-6, np.float32),
    const("time_pads", [0, 1, 0, 0, 0, 0], np.int64),
    const("starts", [0], np.int64),
    const("ends", [-1], np.int64),
    const("time_axis", [1], np.int64),
    const("onset_gain", 2.0, np.float32),
    const("one", 1.0, np.float32),
]
graph = helper.make_graph(
    nodes, "basic_pitch_stand_in",
    [helper.make_tensor_value_info("serving_default_input_2:0", TensorProto.FLOAT, ["n", SAMPLES, 1])],
    [helper.make_tensor_value_info("StatefulPartitionedCall:1", TensorProto.FLOAT, ["n", "frames", KEYS]),
     helper.make_tensor_value_info("StatefulPartitionedCall:2", TensorProto.FLOAT, ["n", "frames", KEYS])],
    initializers)
model = helper.make_model(graph, opset_imports=[helper.make_opsetid("", 17)], producer_name="IxbeLia stand-in")
model.ir_version = 8
onnx.checker.check_model(model)
onnx.save(model, sys.argv[1])
